/*
 * Three authentication modes, with explicit numeric values 0 to 2.
 */
namespace Ellavan.O365.Spa.Sit.Collect.Configuration {
    public enum AuthMode {
        Azure = 0,
        SPApp = 1,
        Cert = 2
    }
}
