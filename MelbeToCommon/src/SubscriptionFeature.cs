namespace MelbeTo.Common
{
    /// <summary>
    /// Feature names, compared as exact strings against Subscription.Features.
    /// </summary>
    public sealed class SubscriptionFeature
    {
        public static readonly string CRM = "CRM";
        public static readonly string AUTHORIZED_ITEMS = "Authorized Items";
        public static readonly string DASHBOARD = "Dashboards";
    }
}
