/*
 * Holds the current and required app version strings for each platform, plus an AllowLogin flag.
 */
using System;
namespace phoneApp.Business_Entities
{
	public class PhoneAppVersionInfoEntity
	{
		public int PIDPhoneAppVersionInfo { get; set; }

		/// <summary>
		/// Versions are plain strings; compared as strings, "1.10" sorts before "1.9", so
		/// comparisons need parsing first.
		/// </summary>
		public string CurrentiOSVersion { get; set; }

		public string CurrentAndroidVersion { get; set; }

		public string RequirediOSVersion { get; set; }

		public string RequiredAndroidVersion { get; set; }

		public DateTime DateAdded { get; set; }

		public DateTime LastModified { get; set; }

		public bool Deleted { get; set; }

		public bool AllowLogin { get; set; }

	}
}
