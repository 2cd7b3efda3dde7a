namespace phoneApp
{
    /// <summary>System settings (PIDSystemSettings) read by name.</summary>
    public enum SettingIndex
    {
        ManualPaymentByProcessingCenterMode = 144,
        ServSchedulingOverride = 174,
        OrderFuelMobileViewingMode = 175,
        MinimumPrepayBalance = 176
    }

    /// <summary>Settings from Ignite (PIDzSystemSetting) read by name.</summary>
    public enum SystemSettingsFromIgnite
    {
        UnitOfMeasurement = 651
    }

    /// <summary>A customer's credit rule (FIDzCreditRule).</summary>
    public enum CreditRules
    {
        OnTerm = 1,
        PastDueThreshold = 2,
        PastDueOffTerm = 3,
        DepositsOnly = 4,
        PastDue = 6,
        PrePaid = 7
    }

    /// <summary>A saved method's kind (FIDzBankAccountType): 1 is a card, anything else a bank account.</summary>
    public enum OrderFuelCCType
    {
        CC = 1
    }

    /// <summary>A customer's accepted payment method (FIDzAcceptedPaymentMethod).</summary>
    public enum PaymentMethods
    {
        HOMEBALANCE = 2,
        BC = 3,
        CREDIT_CARD = 4,
        CHECK = 5,
        ACH = 6,
        DEBIT_CARD = 7,
        NONE = 8
    }
}
