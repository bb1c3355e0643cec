namespace Ellavan.O365.Spa.Sit.Collect.Configuration {
    public enum CommonAppMode {
        UserName = 0,
        ClientSecret = 1,
        // Lost members, named by their callers: CollectHelper's Off and SnapshotCollector's None are
        // the user name and password sign-in (no application mode), as are the request factories'
        // CaModes.CaUsualUser and TenantCollector's ConnectMode.Basic; Undef is what
        // ItemConfigurationConverter gives any other account type.
        Off = UserName,
        None = UserName,
        CaUsualUser = UserName,
        Basic = UserName,
        Undef = -1
    }
}
