/*
 * Player's personal data as exchanged with the profile endpoint. The birthdate is split into three
 * integer fields for day, month and year instead of one date value, and a Password field is also
 * carried.
 */
namespace Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto
{
    public class PlayerProfileDto
    {
        public string Gender { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string EmailAddress { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string PhoneNumber { get; set; }
        public int BirthdateDay { get; set; }
        public int BirthdateMonth { get; set; }
        public int BirthdateYear { get; set; }
        public string Password { get; set; }
    }
}
