/*
 * Lists server principal kinds; with no Unknown member, the default value 0 reads as SQL_LOGIN.
 */
namespace Ellavan.SQLA.Sit.ObjectModel {
    public enum ServerPrincipalType {
        SQL_LOGIN = 0,
        WINDOWS_LOGIN = 1,
        WINDOWS_GROUP = 2,
        SERVER_ROLE = 3,
        CERTIFICATE_MAPPED_LOGIN = 4,
        ASYMMETRIC_KEY_MAPPED_LOGIN = 5
    }
}
