/*
 * Public-field structs for a person, a company and an address, with no behaviour; as structs they
 * are copied on assignment.
 */
namespace CheckoutCore
{
    public enum Title
    {
        /// <summary>
        /// As the zero member, N is what a new Person's Title holds.
        /// </summary>
        N, M, F
    }

    public struct Person
    {
        public Title Title;

        public string Firstname;

        public string Insertion;

        public string LastName;

        public string Phonenumber;

        public string Mobilephone;

        public string Mailaddress;
    }

    public struct Company
    {
        public string Companyname;

        public string COCNumber;

        public string VATNumber;
    }

    public struct Address
    {
        public string Street;

        public string Housenumber;

        public string ZIPCode;

        public string City;

        public string State;

        public int CountryId;
    }
}
