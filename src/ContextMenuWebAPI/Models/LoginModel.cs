/*
 * Carries a user name and password as two plain settable strings.
 */
namespace ContextMenuWebAPI.Models
{
	public class LoginModel
	{
		public string UserName 
		{
			get;
			set;
		}

		public string Password
		{
			get;
			set;
		}
	}
}
