namespace phoneApp.Business_Entities
{
    // This is really a key value pair that will store items we need from the ignite web app config.
    public class SystemSettingFromIgniteEntity
    {
        public int PIDzSystemSetting { get; set; }
        /// <summary>
        /// A setting without a value arrives as null, not zero.
        /// </summary>
        public double? TheValue { get; set; }

    }
}
