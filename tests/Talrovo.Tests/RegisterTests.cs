using System;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using Xunit;

namespace Talrovo.Tests
{
    public class RegisterTests
    {
        public static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

        // two customers paying 77.50 in cash: services by employees 7 and 8, a product by employee 7
        public static readonly string CashSale = "register:101@102\\101," + Today + " 09:30:00@102," + Today + " 10:00:00\\" + Today + " 10:15:00\\101,Jan Peeters@102,An Claes\\"
            + "Knippen@25.00@11@0@0@7@Sofie@101@x@1@501;Kleuren@40.00@12@0@0@8@Tom@102@x@1@502\\Shampoo@12.50@1@31@0@0@7@Sofie@101@501\\\\77.50\\0\\0\\0\\0\\0\\77.50\\7\\501@502\\offline";

        // one customer paying 30.00 by Bancontact for a service by employee 8
        public static readonly string CardSale = "register:103\\103," + Today + " 11:00:00\\" + Today + " 11:30:00\\103,Els Maes\\"
            + "Brushing@30.00@13@0@0@8@Tom@103@x@1@503\\\\\\0\\30.00\\0\\0\\0\\0\\30.00\\7\\503\\offline";

        // one customer paying 30.00 in cash for a service and a product by employee 7, with two discounts
        public static readonly string DiscountSale = "register:104\\104," + Today + " 12:00:00\\" + Today + " 12:30:00\\104,Lies Wouters\\"
            + "Knippen@25.00@14@0@0@7@Sofie@104@x@1@504\\Shampoo@12.50@1@31@0@0@7@Sofie@104@504\\Korting10@5.00@1@104;Vaste klant@2.50@2@104\\30.00\\0\\0\\0\\0\\0\\30.00\\7\\504\\offline";

        public static string DayOf(string isoDate)
        {
            return isoDate.Substring(8, 2) + "/" + isoDate.Substring(5, 2) + "/" + isoDate.Substring(0, 4);
        }

        private static string[] Column(ExcelWorksheet sheet, int column)
        {
            return Enumerable.Range(1, sheet.Dimension.End.Row).Select(row => sheet.Cells[row, column].Text).ToArray();
        }

        [Fact]
        public void CashSaleGoesToCashAndCardSaleToAndere()
        {
            using (var talrovo = new TalrovoProcess())
            {
                Assert.Equal("setAppointmentRegistred", talrovo.Ask(CashSale, "set"));
                Assert.Equal("setAppointmentRegistred", talrovo.Ask(CardSale, "set"));
                talrovo.Ask("isoffline:", "set");

                using (var package = new ExcelPackage(new FileInfo(Path.Combine(talrovo.Folder, "C:/Talrovo/128.xlsx"))))
                {
                    var cash = package.Workbook.Worksheets["cash"];
                    string[] labels = Column(cash, 1);
                    Assert.Equal(2, labels.Count(l => l == "Klant"));
                    Assert.Contains("Datum Afspraak", labels);
                    Assert.Contains("Datum Afgerekend", labels);
                    Assert.Contains("Producten", labels);
                    Assert.Equal(new[] { "Jan Peeters", "An Claes" }, Enumerable.Range(1, labels.Length).Where(r => labels[r - 1] == "Klant").Select(r => cash.Cells[r, 2].Text));
                    Assert.Contains("Knippen", labels);
                    Assert.Contains("Shampoo", labels);
                    int total = Array.IndexOf(labels, "Totaal") + 1;
                    Assert.Equal("77.50", cash.Cells[total + 1, 2].Text);

                    var andere = package.Workbook.Worksheets["andere"];
                    Assert.Contains("Brushing", Column(andere, 1));
                    Assert.DoesNotContain("Brushing", labels);
                }
            }
        }

        [Fact]
        public void DayTotalsCountSalesAndWithdrawal()
        {
            using (var talrovo = new TalrovoProcess())
            {
                talrovo.Send(CashSale);
                talrovo.Send(CardSale);
                Assert.Equal("offlineResults:77,5\\30\\0\\107,5\\95\\12,5", talrovo.Ask("calcRegisterOffline:" + DayOf(Today), "offlineResults:"));
                Assert.Equal("offlineResults:0\\0\\0\\0\\0\\0", talrovo.Ask("calcRegisterOffline:01/01/2020", "offlineResults:"));

                Assert.Equal("registerReducted:", talrovo.Ask("registerReduction:20.00\\Boodschappen\\Kantoor", "registerReducted:"));
                Assert.Equal("offlineResults:77,5\\30\\-20\\107,5\\95\\12,5", talrovo.Ask("calcRegisterOffline:" + DayOf(Today), "offlineResults:"));
                talrovo.Send(DiscountSale);
                Assert.Equal("offlineResults:107,5\\30\\-20\\137,5\\120\\25", talrovo.Ask("calcRegisterOffline:" + DayOf(Today), "offlineResults:"));

                using (var package = new ExcelPackage(new FileInfo(Path.Combine(talrovo.Folder, "C:/Talrovo/128.xlsx"))))
                {
                    var cash = package.Workbook.Worksheets["cash"];
                    int row = Array.IndexOf(Column(cash, 1), "Kassa uitname") + 1;
                    Assert.StartsWith(Today, cash.Cells[row, 2].Text);
                    Assert.Equal(new[] { "-20.00", "Boodschappen", "Kantoor" }, new[] { cash.Cells[row, 3].Text, cash.Cells[row, 4].Text, cash.Cells[row, 5].Text });
                }
            }
        }

        [Fact]
        public void StarEmployeeSumsServicesAndProductsPerEmployee()
        {
            using (var talrovo = new TalrovoProcess())
            {
                talrovo.Send(CashSale);
                talrovo.Send(CardSale);
                Assert.Equal("starEmployee:7@25@12,5;8@70@0;", talrovo.Ask("calcStarEmployee:", "starEmployee:"));
                talrovo.Send(DiscountSale);
                Assert.Equal("starEmployee:7@50@25;8@70@0;", talrovo.Ask("calcStarEmployee:", "starEmployee:"));
            }
        }
    }
}
