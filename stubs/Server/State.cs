// The back-end stand-in's state and its answers (see shared/API.md), computed from data.json's
// contents as later calls change them.
using System.Text.Json.Nodes;

/// <summary>
/// Answers the app's back-end calls from one JSON document held in memory. Handle joins the HTTP
/// method with the lower-cased table name to pick a case. Routes that serve several calls, such as
/// phoneapptools, fuelorder and customerdeliverystatus, then choose by which query keys are
/// present, and the first check that matches, in written order, wins. The instance helpers all
/// share the one data object and reach its named arrays through List, which adds an empty array the
/// first time a name is missing, so later calls see what earlier ones changed, such as linked
/// accounts, saved or deleted payment methods, redeemed coupons and lowered balances. Stored
/// entries are handed out as deep copies, and Handle returns null when no case or key pattern
/// matches, while several lookups that find nothing answer the JsonNull marker instead.
/// </summary>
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
            var since = DateTime.Parse(Text(customer, "CustomerSince"));
            copy["CustSince"] = since.ToString("MM/dd/yyyy");
            copy["CustYear"] = (DateTime.Today.Year - since.Year - (DateTime.Today.DayOfYear < since.DayOfYear ? 1 : 0)).ToString();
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
            case "POST phoneapptools":
                if (q.Has("requestType")) return Request(q);
                if (q.Has("LastName") && q.Has("loginID")) return Link(q);
                if (q.Has("Phone1Type") || q.Has("AccountNum")) return Record("changeRequests", q);
                if (q.Has("pidCB") && q.Has("payAmount")) return Pay(q, body);
                if (q.Has("pidCB") && !q.Has("payAmount")) return JsonValue.Create(SaveMethod(q) == null ? "INVALIDREQUEST" : "Success");
                if (q.Has("accountNumber")) return SignUp(q);
                break;
            case "PUT phoneapptools":
                if (q.Has("newPassword")) return SetLogin(q["loginID"], "Password", q["newPassword"]);
                if (q.Has("isPrimary")) return EditMethod(q);
                if (q.Has("vaultID") && q.Has("cardType")) return DeleteMethod(q);
                if (q.Only("loginID")) return SetLogin(q["loginID"], "ChangePasswordAtNextLogin", false);
                break;
            case "GET customerdeliverystatus":
                if (q.Has("custNum") && q.Has("custFuelID")) return Detail(Tank(q["custFuelID"]));
                if (q.Has("custFuelID")) return Tank(q["custFuelID"])?["History"]?.DeepClone() ?? JsonNull;
                return new JsonArray(Tanks(q["custNum"]).Select(Detail).ToArray());
            case "GET customerservicestatus":
                if (q.Has("PIDCustBilling"))
                    return new JsonArray(List("workOrders").Where(w => Text(w, "FIDCustomerBilling") == q["PIDCustBilling"] && DateTime.Parse(Text(w, "ScheduleStartDateTime")) >= DateTime.Today)
                        .OrderBy(w => DateTime.Parse(Text(w, "ScheduleStartDateTime"))).Select(w => w.DeepClone()).ToArray());
                if (q.Has("custNum"))
                    return new JsonArray(List("equipment").Where(e => Text(e, "CustNum") == q["custNum"]).Select(e => e.DeepClone()).ToArray());
                break;
            case "GET servicecontract":
                return List("serviceContracts").DeepClone();
            case "GET fuelorder":
                if (q.Has("quantity")) return Price(q);
                if (q.Has("fidInvItem")) return (data["volumeTiers"]?[q["fidInvItem"]] ?? new JsonArray()).DeepClone();
                break;
            case "GET customercoupon":
                return new JsonArray(List("coupons").Where(c => Text(c, "FIDCustomerBilling") == q["custbillingid"]).Select(c => c.DeepClone()).ToArray());
            case "POST fuelorder":
                return Add("fuelOrders", "PIDFuelOrder", body);
            case "POST fuelorderdetail":
                return Add("fuelOrderDetails", "PIDFuelOrderDetail", body);
            case "PUT fuelorder":
                if (q.Has("couponID"))
                {
                    var coupon = List("coupons").FirstOrDefault(c => Text(c, "PIDCustomerCoupon") == q["couponID"]);
                    if (coupon != null) coupon["RedemptionDate"] = DateTime.Now.ToString("s");
                    return JsonValue.Create(coupon != null || q["couponID"] == "0");
                }
                return Record("promoUses", q);
            case "GET custcreditcardvault":
                return new JsonArray(List("vault").Where(v => Text(v, "FIDCustomerBilling") == q["custbillingid"] && !(v["Deleted"]?.GetValue<bool>() ?? false)).Select(v => v.DeepClone()).ToArray());
            case "GET custcreditcardvault/creditcardcompanies":
                return List("cardCompanies").DeepClone();
            case "GET customersearch":
                return Search(q);
            case "PUT phoneapptools/changeemail":
                return ChangeEmail(q["currentEmail"], q["loginID"]);
            case "PUT phoneapptools/changeinvstate":
                var billing = List("customers").FirstOrDefault(c => Text(c, "PIDCustBilling") == q["PIDCustBilling"]);
                if (billing == null) return JsonValue.Create("No account was found.");
                billing["FIDzStatementFormat"] = int.Parse(q["FIDzStatementFormat"]);
                billing["FIDzInvoiceFormat"] = int.Parse(q["FIDzInvoiceFormat"]);
                return JsonValue.Create("Success");
            case "GET resetpassword":
                if (Login(q["useremail"]) == null) return JsonValue.Create(false);
                Console.WriteLine($"[e-mail] to {q["useremail"]}: password reset link");
                return JsonValue.Create(true);
        }
        return null;
    }

    JsonNode SetLogin(string loginId, string key, JsonNode value)
    {
        var login = Login(loginId);
        if (login == null) return JsonValue.Create(false);
        login[key] = value;
        return JsonValue.Create(true);
    }

    static string Digits(string text) => new string((text ?? "").Where(char.IsDigit).ToArray());

    JsonArray Tanks(string custNum) => new JsonArray(List("tanks").Where(t => Text(t, "CustNum") == custNum).Select(t => t.DeepClone()).ToArray());

    JsonObject Tank(string custFuelId) => List("tanks").OfType<JsonObject>().FirstOrDefault(t => Text(t, "custfuelID") == custFuelId);

    /// <summary>A tank as the app sees it: without the server's own fields.</summary>
    static JsonNode Detail(JsonNode tank)
    {
        if (tank == null) return JsonNull;
        var copy = tank.DeepClone().AsObject();
        foreach (var own in new[] { "CustNum", "TaxRate", "TicketsOut", "History" }) copy.Remove(own);
        return copy;
    }

    static decimal Number(string text) => decimal.TryParse(text, out var value) ? value : 0m;

    /// <summary>The price of an order of the tank's fuel: the tank's (or volume tier's) price per
    /// gallon less the promotion's per-gallon discount, plus options and the signed promotion
    /// total, and the tax.</summary>
    JsonNode Price(Query q)
    {
        var tank = Tank(q["custFuelID"]);
        if (tank == null) return JsonNull;
        var quantity = Number(q["quantity"]);
        // A volume tier "min|max|x|price|" for the tank's fuel sets the price of quantities in its range.
        var tier = (data["volumeTiers"]?[Text(tank["InvItemDetails"], "FIDInventoryItem")]?.AsArray() ?? new JsonArray())
            .Select(t => t.ToString().Split('|')).FirstOrDefault(t => Number(t[0]) <= quantity && quantity <= Number(t[1]));
        var full = Number(tier?[3] ?? Text(tank, "price"));
        var perGallon = full - Number(q["thePromoDiscountPerGal"]);
        // thePromoTotal comes signed (the app sends flat promotions and coupon dollars as one negative
        // amount); theCouponTotal repeats the coupon part of it.
        var subTotal = Math.Round(perGallon * quantity + Number(q["theOptionAmt"]) + Number(q["thePromoTotal"]), 2, MidpointRounding.AwayFromZero);
        var customer = Customer(Text(tank, "CustNum"));
        return new JsonObject
        {
            ["PricePerGallon"] = perGallon,
            ["FullPricePerGallon"] = full,
            ["SubTotal"] = subTotal,
            ["TaxTotal"] = Math.Round(subTotal * (tank["TaxRate"]?.GetValue<decimal>() ?? 0m), 2, MidpointRounding.AwayFromZero),
            ["tmpTicketsOut"] = tank["TicketsOut"]?.GetValue<int>() ?? 0,
            ["onHold"] = customer?["IsCreditHoldFuel"]?.GetValue<bool>() ?? false,
            ["DeliveryDate"] = DateTime.Today.AddDays(tank["Zone"]?["BusinessDaysToAdd"]?.GetValue<int>() ?? 0).ToString("s"),
            ["TheDeliveryFee"] = 0, ["BelowMinFeeToCharge"] = 0, ["BelowMinQty"] = 0,
            ["TheMinimumGallons"] = tank["Zone"]?["MinimumDelivery"]?.GetValue<int>() ?? 0,
        };
    }

    /// <summary>Records a customer's request (1 automatic delivery, 2 service contract, 9 service,
    /// 10 tune-up) and e-mails the confirmation.</summary>
    JsonNode Request(Query q)
    {
        var request = new JsonObject();
        foreach (var key in new[] { "requestType", "custNum", "FIDCustomerFuel", "FIDCustEquipment", "FIDServiceContract", "description", "description2", "email", "PIDLoginUser" })
            request[key] = q[key];
        List("requests").Add(request);
        Console.WriteLine($"[request] {request.ToJsonString()}");
        Console.WriteLine($"[e-mail] to {q["email"]}: request {q["requestType"]} received");
        return JsonValue.Create("Success");
    }

    /// <summary>The customers matching every non-empty field, one row a location (a tank's or
    /// equipment's location number) for a location search, else one row a billing account.</summary>
    JsonNode Search(Query q)
    {
        bool Has(string given, string value) => string.IsNullOrEmpty(given) || (value ?? "").Contains(given.Trim(), StringComparison.OrdinalIgnoreCase);
        var rows = new JsonArray();
        foreach (var c in List("customers").OfType<JsonObject>())
        {
            var street = Text(c, "StreetNumber") + " " + Text(c, "Street");
            var phones = string.Join(" ", new[] { "Phone1", "Phone2", "Phone3" }.Select(p => Digits(Text(c, p))));
            if (!Has(q["lastName"], Text(c, "LastName")) || !Has(q["firstName"], Text(c, "FirstName")) || !Has(q["street"], street)
                || !Has(q["city"], Text(c, "City")) || !Has(Digits(q["phoneNumber"]), phones)
                || !(string.IsNullOrEmpty(q["zipCode"]) || q["zipCode"].Trim() == Text(c, "ZipCode"))
                || !(string.IsNullOrEmpty(q["custNum"]) || q["custNum"].Trim() == Text(c, "CustNum")))
                continue;
            var locations = q["isLocSearch"] == "True"
                ? List("tanks").Concat(List("equipment")).Where(t => Text(t, "CustNum") == Text(c, "CustNum")).Select(t => t["locationnumber"].GetValue<int>()).Distinct().DefaultIfEmpty(1).ToList()
                : new List<int> { 0 };
            foreach (var location in locations)
                rows.Add(new JsonObject
                {
                    ["CustomerNumber"] = Text(c, "CustNum"), ["LocationNumber"] = location,
                    ["LastName"] = Text(c, "LastName"), ["FirstName"] = Text(c, "FirstName"),
                    ["Address"] = street, ["City"] = Text(c, "City"), ["ZipCode"] = Text(c, "ZipCode"),
                    ["Phone"] = Text(c, "Phone1"), ["PIDCustLocation"] = location, ["PIDCustBilling"] = c["PIDCustBilling"].GetValue<int>(),
                });
        }
        return rows;
    }

    /// <summary>A given last delivery date must be one of the account's tanks' last deliveries;
    /// an empty date, or an account with no deliveries, is not checked.</summary>
    bool DeliveryDateMatches(string custNum, string date)
    {
        var deliveries = Tanks(custNum).Select(t => Text(t, "lastdeliverydate")).Where(d => !string.IsNullOrEmpty(d)).ToList();
        return string.IsNullOrEmpty(date) || deliveries.Count == 0
            || deliveries.Any(d => DateTime.TryParse(date, out var given) && DateTime.Parse(d).Date == given.Date);
    }

    JsonObject Method(string vaultId) => List("vault").OfType<JsonObject>().FirstOrDefault(v => Text(v, "VaultID") == vaultId && !(v["Deleted"]?.GetValue<bool>() ?? false));

    static string LastDay(string month, string year) =>
        int.TryParse(month, out var m) && int.TryParse(year, out var y) && m >= 1 && m <= 12
            ? new DateTime(y < 100 ? 2000 + y : y, m, 1).AddMonths(1).AddDays(-1).ToString("s") : "2099-12-31T00:00:00";

    /// <summary>Makes one of the account's methods primary (OrderToShow 1), the others not.</summary>
    void MakePrimary(JsonObject method)
    {
        foreach (var other in List("vault").Where(v => Text(v, "FIDCustomerBilling") == Text(method, "FIDCustomerBilling")))
            other["OrderToShow"] = 0;
        method["OrderToShow"] = 1;
    }

    /// <summary>A new bank account whose routing number the data marks as failing verification.</summary>
    bool Unverifiable(Query q) => List("unverifiableRoutingNumbers").Any(r => r.ToString() == (q["routingNo"] ?? q["routingNum"]));

    /// <summary>Saves a new card or bank account in the vault (masked: last four digits only);
    /// null when the bank account fails verification.</summary>
    JsonObject SaveMethod(Query q)
    {
        var isCard = q.Flag("isCC");
        var number = Digits(q["ccNum"] ?? q["bnkAcctNum"]);
        if (!isCard && Unverifiable(q)) return null;
        var company = List("cardCompanies").FirstOrDefault(c => Text(c, "PIDzPaymentMethod") == q["ccType"]);
        var pid = List("vault").Select(v => v["PIDCustomerCreditCard"].GetValue<int>()).DefaultIfEmpty(0).Max() + 1;
        var method = new JsonObject
        {
            ["PIDCustomerCreditCard"] = pid, ["FIDCustomerBilling"] = int.Parse(q["pidCB"]),
            ["FIDInventoryItem"] = isCard ? company?["FIDInventoryItem"]?.GetValue<int>() ?? 0 : 0,
            ["InventoryItemName"] = isCard ? Text(company, "Name") : (q["bankAcctType"] == "1" ? "Savings" : "Checking"),
            ["LastFour"] = number.Length >= 4 ? number.Substring(number.Length - 4) : number,
            ["ExpirationDate"] = isCard ? LastDay(q["expM"] ?? q["expMonth"], q["expY"] ?? q["expYear"]) : "2099-12-31T00:00:00",
            ["FirstName"] = q["fN"], ["LastName"] = q["lN"], ["StreetNumber"] = q["streetN"], ["Street"] = q["street"],
            ["City"] = q["city"], ["State"] = q["state"], ["ZipCode"] = q["zipCode"],
            ["RoutingNumber"] = isCard ? "" : q["routingNo"] ?? q["routingNum"], ["BankName"] = isCard ? "" : q["bankName"] ?? q["bankN"],
            ["FIDzBankAccountType"] = isCard ? 1 : 2, ["VaultID"] = "V" + pid, ["VaultLastUpdated"] = DateTime.Now.ToString("s"),
            ["OrderToShow"] = 0, ["IsDebit"] = q.Flag("isDebit"), ["Deleted"] = false,
        };
        List("vault").Add(method);
        if (q.Flag("isDefault")) MakePrimary(method);
        return method;
    }

    static JsonObject PaymentAnswer(string status, string reason = "") => new JsonObject
    {
        ["Status"] = status, ["ErrorMessage"] = reason, ["ErrorReason"] = reason, ["feeRequired"] = "0", ["feeAmount"] = "0", ["TransactionNum"] = "",
    };

    /// <summary>The card charge (a plain stand-in): approves, asking first for the fee that the data
    /// puts on a card company, refuses a bank account that fails verification, lowers the balance
    /// (oldest aging first), records the payment and saves a new method when asked.</summary>
    JsonNode Pay(Query q, string body)
    {
        var amount = Number(q["payAmount"]);
        var saved = string.IsNullOrEmpty(q["vaultID"]) ? null : Method(q["vaultID"]);
        var isCard = saved != null ? saved["FIDzBankAccountType"].GetValue<int>() == 1 : q.Flag("isCC");
        if (!isCard && saved == null && Unverifiable(q))
            return PaymentAnswer("INVALIDREQUEST", "The bank account could not be verified.");
        var company = isCard ? List("cardCompanies").FirstOrDefault(c => saved != null ? Text(c, "Name") == Text(saved, "InventoryItemName") : Text(c, "PIDzPaymentMethod") == q["ccType"]) : null;
        var fee = Math.Round(amount * (company?["FeePercent"]?.GetValue<decimal>() ?? 0m) / 100m, 2, MidpointRounding.AwayFromZero);
        if (fee > 0 && q["feeAcknowledged"] != "true")
        {
            var ask = PaymentAnswer("");
            ask["feeRequired"] = "1";
            ask["feeAmount"] = fee.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return ask;
        }
        var customer = Customer(q["custNum"]);
        if (customer == null) return PaymentAnswer("ERROR", "No account was found.");
        var left = amount;
        foreach (var bucket in new[] { "Balance120", "Balance90", "Balance60", "Balance30", "Balance0" })
        {
            var take = Math.Min(left, customer[bucket].GetValue<decimal>());
            customer[bucket] = customer[bucket].GetValue<decimal>() - take;
            left -= take;
        }
        foreach (var total in new[] { "Balance", "TotalDue", "DiscountedTotal", "NonBudgetBalanceDue" })
            customer[total] = customer[total].GetValue<decimal>() - amount;
        if (saved == null && q.Flag("isDefault")) SaveMethod(q);
        var payments = List("payments");
        var transaction = "P" + (payments.Count + 1);
        payments.Add(new JsonObject { ["TransactionNum"] = transaction, ["custNum"] = q["custNum"], ["amount"] = amount, ["fee"] = fee, ["fromFuelOrder"] = q["fromFuelOrder"], ["lines"] = body == null ? null : JsonNode.Parse(body) });
        Console.WriteLine($"[payment] {transaction} {q["custNum"]} {amount} fee {fee}");
        var answer = PaymentAnswer("Success");
        answer["TransactionNum"] = transaction;
        return answer;
    }

    JsonNode EditMethod(Query q)
    {
        var method = Method(q["vaultID"]);
        if (method == null) return JsonValue.Create("No such payment method.");
        if (method["FIDzBankAccountType"].GetValue<int>() == 1 && !string.IsNullOrEmpty(q["expMonth"]))
            method["ExpirationDate"] = LastDay(q["expMonth"], q["expYear"]);
        if (q.Flag("isPrimary")) MakePrimary(method);
        return JsonValue.Create("Success");
    }

    JsonNode DeleteMethod(Query q)
    {
        var method = Method(q["vaultID"]);
        if (method == null) return JsonValue.Create("No such payment method.");
        method["Deleted"] = true;
        return JsonValue.Create("Deleted Successfuly!");
    }

    /// <summary>Stores the posted entity under a new id and answers the id.</summary>
    JsonNode Add(string list, string idKey, string body)
    {
        var entity = JsonNode.Parse(body ?? "{}").AsObject();
        var id = List(list).Count + 1;
        entity[idKey] = id;
        List(list).Add(entity);
        Console.WriteLine($"[{list}] {entity.ToJsonString()}");
        return JsonValue.Create(id);
    }

    /// <summary>Records what the call asks for (the office acts on it) and answers true.</summary>
    JsonNode Record(string list, Query q)
    {
        var record = new JsonObject();
        foreach (var key in q.Keys) record[key] = q[key];
        List(list).Add(record);
        Console.WriteLine($"[{list}] {record.ToJsonString()}");
        return JsonValue.Create(true);
    }

    JsonNode ChangeEmail(string current, string wanted)
    {
        var login = Login(current);
        if (login == null) return JsonValue.Create("Your login was not found.");
        if (!System.Text.RegularExpressions.Regex.IsMatch(wanted ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return JsonValue.Create("That is not a valid e-mail address.");
        if (Login(wanted) != null) return JsonValue.Create("That e-mail address is already used by a login.");
        login["LoginID"] = wanted;
        return JsonValue.Create("Your login e-mail address was changed.");
    }

    /// <summary>Links another account to the login after checking its last name (and last delivery date when given).</summary>
    JsonNode Link(Query q)
    {
        var login = Login(q["loginID"]);
        var customer = Customer(q["CustNum"]);
        if (login == null || customer == null) return JsonValue.Create("No account was found with that account number.");
        if (!Same(q["LastName"].Trim(), Text(customer, "LastName"))) return JsonValue.Create("The last name does not match our records for that account.");
        if (!DeliveryDateMatches(q["CustNum"], q["LastDeliveryDate"]))
            return JsonValue.Create("The last delivery date does not match our records for that account.");
        var accounts = login["Accounts"].AsArray();
        if (accounts.Any(a => a.ToString() == q["CustNum"])) return JsonValue.Create("That account is already linked to your login.");
        accounts.Add(q["CustNum"]);
        return JsonValue.Create("The account was linked to your login.");
    }

    /// <summary>Creates a login for an account that has none, after checking the customer's details.</summary>
    JsonNode SignUp(Query q)
    {
        var customer = Customer(q["accountNumber"]);
        JsonNode Refuse(string why) => JsonValue.Create("Error|" + why);
        if (customer == null) return Refuse("No account was found with that account number.");
        if (!string.IsNullOrEmpty(q["lastName"]) && !Same(q["lastName"].Trim(), Text(customer, "LastName")))
            return Refuse("The last name does not match our records for that account.");
        if (!string.IsNullOrEmpty(q["phoneNumber"]) && !new[] { "Phone1", "Phone2", "Phone3" }.Any(p => Digits(Text(customer, p)) != "" && Digits(Text(customer, p)) == Digits(q["phoneNumber"])))
            return Refuse("The phone number does not match our records for that account.");
        if (!DeliveryDateMatches(q["accountNumber"], q["lastDeliveryDate"]))
            return Refuse("The last delivery date does not match our records for that account.");
        if (List("logins").Any(l => l["Accounts"].AsArray().Any(a => a.ToString() == q["accountNumber"])))
            return Refuse("That account already has a login.");
        if (Login(q["emailAddress"]) != null) return Refuse("That e-mail address is already used by a login.");
        List("logins").Add(new JsonObject
        {
            ["PIDLoginUser"] = List("logins").Max(l => l["PIDLoginUser"].GetValue<int>()) + 1,
            ["LoginID"] = q["emailAddress"],
            ["Password"] = q["password"],
            ["AdminRights"] = 0,
            ["ChangePasswordAtNextLogin"] = false,
            ["Accounts"] = new JsonArray(q["accountNumber"]),
        });
        if (q["SendNewCustEmail"] == "True") Console.WriteLine($"[e-mail] to {q["emailAddress"]}: your login was created");
        return JsonValue.Create("Success|Your login was created. You can now log in with your e-mail address and password.");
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
        if (q.Has("promoCode"))
            return new JsonArray(List("promoCodes").Where(p => Same(Text(p, "promoCode"), q["promoCode"]?.Trim()) && Text(p, "promoInvId") == q["FIDInventoryItem"]
                && DateTime.Parse(Text(p, "promoStartDate")) <= DateTime.Now && DateTime.Parse(Text(p, "promoEndDate")) >= DateTime.Today
                && (double)Number(q["qte"]) >= p["promoMinQte"].GetValue<double>()).Select(p => p.DeepClone()).ToArray());
        if (q.Has("tmpTransactionID"))
        {
            Console.WriteLine($"[e-mail] fuel order receipt for {q["CustNum"]}, transaction {q["tmpTransactionID"]}");
            return JsonValue.Create("SUCCESS");
        }
        if (q.Only("custNum"))
            return (data["transactions"]?[q["custNum"]] ?? new JsonArray()).DeepClone();
        if (q.Has("emailFrom"))
        {
            Console.WriteLine($"[e-mail] from {q["emailFrom"]} to {q["emailTo"]}: {q["subject"]}\n{q["message"]}");
            return JsonValue.Create(true);
        }
        return null;
    }
}
