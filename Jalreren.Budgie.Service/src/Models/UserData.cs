namespace Jalreren.Budgie.Service.Models
{
    /// <summary>
    /// The login form's fields.
    /// </summary>
    public class UserData
    {
        public string UserName { get; set; }

        public string Tckn { get; set; }

        public string TelNo { get; set; }
    }
}
