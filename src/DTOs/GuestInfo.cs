/*
 * Carries one guest row from the customer file; every field, Discount included, stays as raw text.
 */
namespace LormeDor.Front.PelriRen.DTOs
{
    public class GuestInfo
    {
        public string CardId { get; set; }
        public string Surname { get; set; }
        public string Name { get; set; }
        public string Patname { get; set; }
        public string Discount { get; set; }
    }
}
