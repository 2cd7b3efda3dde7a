// The back-end stand-in's state and its answers (see shared/API.md), computed from data.json's
// contents as later calls change them.
using System.Text.Json.Nodes;

public class State
{
    readonly JsonObject data;

    public State(JsonObject data) { this.data = data; }

    /// <summary>The answer "null" (JSON null), told apart from no answer at all.</summary>
    public static readonly JsonNode JsonNull = JsonValue.Create("null");

    JsonArray List(string name) => data[name] as JsonArray ?? (JsonArray)(data[name] = new JsonArray());

    static string Text(JsonNode node, string key) => node?[key]?.ToString();

    static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    public bool ApiUserValid(string credentials) =>
        List("apiUsers").Any(u => Text(u, "UserName") + ":" + Text(u, "Password") == credentials);

    JsonObject Login(string loginId) => List("logins").OfType<JsonObject>().FirstOrDefault(l => Same(Text(l, "LoginID"), loginId));

    JsonObject Customer(string custNum) => List("customers").OfType<JsonObject>().FirstOrDefault(c => Text(c, "CustNum") == custNum);

    /// <summary>One LoginUserEntity for each account the login is linked to.</summary>
    JsonArray LoginUsers(JsonObject login)
    {
        var list = new JsonArray();
        int link = 0;
        foreach (var account in login["Accounts"].AsArray())
            list.Add(new JsonObject
            {
                ["PIDAccountCustomerLink"] = ++link,
                ["PIDLoginUser"] = login["PIDLoginUser"].GetValue<int>(),
                ["LoginID"] = Text(login, "LoginID"),
                ["CustomerNumber"] = account.ToString(),
                ["AdminRights"] = login["AdminRights"]?.GetValue<int>() ?? 0,
                ["Employee"] = (login["AdminRights"]?.GetValue<int>() ?? 0) > 0,
                ["Visible"] = true,
                ["ChangePasswordAtNextLogin"] = login["ChangePasswordAtNextLogin"]?.GetValue<bool>() ?? false,
            });
        return list;
    }

    /// <summary>The accounts with these numbers, in the data's order, each marked with the login.</summary>
    JsonArray Accounts(IEnumerable<string> custNums, int loginUserId)
    {
        var wanted = custNums.ToHashSet();
        var list = new JsonArray();
        foreach (var customer in List("customers").OfType<JsonObject>().Where(c => wanted.Contains(Text(c, "CustNum"))))
        {
            var copy = customer.DeepClone().AsObject();
            if (loginUserId > 0) copy["FIDLoginUser"] = loginUserId;
            list.Add(copy);
        }
        return list;
    }

    public JsonNode Handle(string method, string table, Query q, string body)
    {
        switch (method + " " + table.ToLowerInvariant())
        {
            case "GET systemsetting": return List("SystemSetting").DeepClone();
            case "GET systemsettingfromignite": return List("SystemSettingFromIgnite").DeepClone();
            case "GET systemmessage":
                if (q.Has("id")) return List("SystemMessage").FirstOrDefault(m => Text(m, "PIDSystemMessage") == q["id"])?.DeepClone() ?? JsonNull;
                return List("SystemMessage").DeepClone();
            case "GET phoneappversioninfo":
                return List("PhoneAppVersionInfo").FirstOrDefault(v => Text(v, "PIDPhoneAppVersionInfo") == q["ID"])?.DeepClone();
            case "POST loginuser":
                List("loginRecords").Add(new JsonObject { ["FIDLoginUser"] = q["FIDLoginUser"], ["When"] = DateTime.Now.ToString("s") });
                return JsonValue.Create(true);
            case "GET loginuser":
                var byId = Login(q["loginID"]);
                return byId == null ? new JsonArray() : LoginUsers(byId);
            case "GET custbilling/custbillingquicklookup":
                return Accounts((q["custNum"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), 0);
            case "GET phoneapptools":
                return PhoneAppToolsGet(q);
        }
        return null;
    }

    JsonNode PhoneAppToolsGet(Query q)
    {
        if (q.Has("username"))
        {
            var login = Login(q["username"]);
            if (login == null || Text(login, "Password") != q["password"]) return JsonNull;
            var loginUserId = login["PIDLoginUser"].GetValue<int>();
            return new JsonObject
            {
                ["AccountLoginResult"] = "Success",
                ["LoginUserResult"] = LoginUsers(login),
                ["CustBillingQuickLookupResult"] = Accounts(login["Accounts"].AsArray().Select(a => a.ToString()), loginUserId),
                ["SystemMessageResult"] = List("SystemMessage").DeepClone(),
                ["SystemSettingResult"] = List("SystemSetting").DeepClone(),
                ["SystemSettingFromIgniteResult"] = List("SystemSettingFromIgnite").DeepClone(),
            };
        }
        if (q.Has("emailFrom"))
        {
            Console.WriteLine($"[e-mail] from {q["emailFrom"]} to {q["emailTo"]}: {q["subject"]}\n{q["message"]}");
            return JsonValue.Create(true);
        }
        return null;
    }
}
