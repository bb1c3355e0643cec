namespace Ellavan.O365.Spa.Sit.Collect.Configuration {
    public enum CommonAppMode {
        UserName = 0,
        ClientSecret = 1
    }
}
