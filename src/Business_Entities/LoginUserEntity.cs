/*
 * Holds a login user's fields together with an account-customer link id, a link deleted flag and
 * search counters; values are only stored, so nothing here checks SearchCounter against
 * DailySearchLimit.
 */
using System;
namespace phoneApp.Business_Entities
{
	public class LoginUserEntity
	{
		public int PIDAccountCustomerLink { get; set; }
		public int PIDLoginUser { get; set; }

		public string LoginID { get; set; }

		public string CustomerNumber { get; set; }

		public string Password { get; set; }

		public int AdminRights { get; set; }

		public bool Visible { get; set; }

		/// <summary>
		/// The DateTime members are non-nullable, so one that is never set reads as
		/// DateTime.MinValue.
		/// </summary>
		public DateTime LastModified { get; set; }

		public bool Employee { get; set; }

		public bool ChangePasswordAtNextLogin { get; set; }

		public bool Deleted { get; set; }

		public int DailySearchLimit { get; set; }

		public int SearchCounter { get; set; }

		public DateTime SearchDateTime { get; set; }

		public DateTime DownloadDate { get; set; }

		public DateTime DateAdded { get; set; }

		public bool LinkDeleted { get; set; }

		public bool NewOnline { get; set; }

	}
}
