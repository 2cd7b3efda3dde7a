/*
 * Single shared instance that carries a secret key string, null until set.
 */
namespace phoneApp.Singletons
{
    public class AppCenterSingleton
    {
        public static AppCenterSingleton appCenterSingleton = new AppCenterSingleton();

        public string SecretKey { get; set; }
    }
}
