namespace NiftyHelper.objects
{
    /// <summary>
    /// Holds one contact's fields as strings, as they stand in AllContacts.xml.
    /// </summary>
    public class ContactDetails
    {
        public string ContactID { get; set; }
        public string GroupID { get; set; }
        public string NickName { get; set; }
        public string PhoneNumber { get; set; }
        public string TotalCalls { get; set; }

        public ContactDetails(string contactID, string groupID, string nickName, string phoneNumber, string totalCalls)
        {
            ContactID = contactID; GroupID = groupID; NickName = nickName; PhoneNumber = phoneNumber; TotalCalls = totalCalls;
        }

        // A row's call button has its contact as Tag, which btnCall_Click reads as "name|number".
        public override string ToString()
        {
            return NickName + "|" + PhoneNumber;
        }
    }
}
