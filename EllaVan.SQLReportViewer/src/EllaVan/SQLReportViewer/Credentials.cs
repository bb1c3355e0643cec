/*
 * Plain holder for a user name and a password, both null until set.
 */
namespace EllaVan.SQLReportViewer
{
  public class Credentials
  {
    string _UserName;

    public string UserName
    {
      get { return _UserName; }
      set { _UserName = value; }
    }
    string _Password;

    public string Password
    {
      get { return _Password; }
      set { _Password = value; }
    }
  }
}
