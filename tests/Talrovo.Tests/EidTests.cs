using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace Talrovo.Tests
{
    public class EidTests
    {
        [Fact]
        public void CardWithPhotoIsReadLoggedAndItsPhotoSaved()
        {
            using (var talrovo = new TalrovoProcess())
            {
                using (var photo = new Bitmap(30, 40))
                {
                    photo.Save(Path.Combine(talrovo.Folder, "photo.jpg"), ImageFormat.Jpeg);
                }
                File.WriteAllText(Path.Combine(talrovo.Folder, "eid-card.txt"), "Surname=Peeters\nFirstNames=Jan Karel\nBirthDate=1985-03-17\nSex=F\nCardNumber=592123456789\n"
                    + "Municipality=Gent\nStreet=Kerkstraat 12\nZip=9000\nAddressMunicipality=Sint-Amandsberg\nPhoto=photo.jpg\n");

                Assert.Equal("eID:Peeters\\Jan\\Kerkstraat 12\\9000\\Gent\\17/03/1985\\F\\592-1234567-89", talrovo.Ask("readeID:", "eID:"));
                Assert.Equal("Peeters\tJan\tKerkstraat 12\t9000\tGent\t17/03/1985\tF\t592-1234567-89\n", talrovo.ReadFile("C:\\Talrovo\\System Folder\\eidLog.txt"));
                using (var saved = Image.FromFile(Path.Combine(talrovo.Folder, "C:\\Talrovo\\Photos\\592-1234567-89.jpg")))
                {
                    Assert.Equal(new Size(30, 40), saved.Size);
                }
            }
        }

        [Fact]
        public void WithoutCardTheAnswerIsEmpty()
        {
            using (var talrovo = new TalrovoProcess())
            {
                Assert.Equal("eID:", talrovo.Ask("readeID:", "eID:"));
            }
        }
    }
}
