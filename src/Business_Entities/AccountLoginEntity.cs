/*
 * Plain data holder for a login account, with settable properties and no validation.
 */
namespace phoneApp.Business_Entities
{
	public class AccountLoginEntity
	{
		public int pidloginuser { get; set; }

		public string LoginID { get; set; }

		public string Password { get; set; }

		/// <summary>
		/// AdminRights is a string here, while LoginUserEntity stores a property of the same name
		/// as an int.
		/// </summary>
		public string AdminRights { get; set; }

		public bool Visible { get; set; }

		public bool Employee { get; set; }

		public bool Deleted { get; set; }
	}
}
