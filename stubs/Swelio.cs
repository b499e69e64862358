// Replacement of Swelio.Engine, the Belgian eID card library, which no registry serves: the members
// Talrovo.cs calls. The card in the reader is the file eid-card.txt in the working folder (key=value lines);
// without that file there is no card.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace Swelio.Engine
{
    public enum Gender
    {
        Male,
        Female
    }

    public class CardEventArgs : EventArgs
    {
    }

    public class Identity
    {
        public string Surname { get; set; }
        public string FirstName1 { get; set; }
        public DateTime BirthDate { get; set; }
        public Gender Sex { get; set; }
        public string CardNumber { get; set; }
        public string Municipality { get; set; }
    }

    public class Address
    {
        public string Street { get; set; }
        public string Zip { get; set; }
        public string Municipality { get; set; }
    }

    public static class CardNumber
    {
        // the 12 digits as printed on the card: 000-0000000-00
        public static string ToString(string number)
        {
            return number.Substring(0, 3) + "-" + number.Substring(3, 7) + "-" + number.Substring(10, 2);
        }
    }

    public class Card
    {
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        internal Card(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                int at = line.IndexOf('=');
                if (at > 0)
                {
                    fields[line.Substring(0, at).Trim()] = line.Substring(at + 1).Trim();
                }
            }
        }

        private string Field(string key)
        {
            string value;
            return fields.TryGetValue(key, out value) ? value : "";
        }

        public Identity ReadIdentity()
        {
            return new Identity
            {
                Surname = Field("Surname"),
                FirstName1 = Field("FirstNames"),
                BirthDate = DateTime.ParseExact(Field("BirthDate"), "yyyy-MM-dd", CultureInfo.InvariantCulture),
                Sex = Field("Sex") == "F" ? Gender.Female : Gender.Male,
                CardNumber = Field("CardNumber"),
                Municipality = Field("Municipality")
            };
        }

        public Address ReadAddress()
        {
            return new Address { Street = Field("Street"), Zip = Field("Zip"), Municipality = Field("AddressMunicipality") };
        }

        public Image ReadPhoto()
        {
            return Field("Photo") == "" ? null : Image.FromFile(Field("Photo"));
        }
    }

    public class CardReader
    {
        public Card GetCard(bool wait)
        {
            return File.Exists("eid-card.txt") ? new Card("eid-card.txt") : null;
        }
    }

    public class Manager : IDisposable
    {
        public bool Active { get; set; }

        public event EventHandler<CardEventArgs> CardInserted;

        public event EventHandler<CardEventArgs> CardRemoved;

        public CardReader GetReader()
        {
            return new CardReader();
        }

        public void Dispose()
        {
        }
    }
}
