/*
 * Holds one process-wide store address string, empty until assigned.
 */
using System;
namespace phoneApp.Services
{
    public static class LoginService
    {
        public static String StoreURL = "";
    }
}
