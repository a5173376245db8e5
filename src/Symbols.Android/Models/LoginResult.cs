/*
 * Login response that adds the user name and promotion id to the shared fields.
 */
namespace Symbols.Models
{
    public class LoginResult : BaseResult
    {
        public string Username { get; set; }
        public int PromotionId { get; set; }
    }
}
