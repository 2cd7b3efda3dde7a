/*
 * Holds one setting's id, its value as a string, and a deleted flag.
 */
namespace phoneApp.Business_Entities
{
	public class SystemSettingEntity
	{
		public int PIDSystemSettings { get; set; }

		public string SettingValue { get; set; }

		public bool Deleted { get; set; }

	}
}
