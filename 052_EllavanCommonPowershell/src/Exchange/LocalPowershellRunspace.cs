namespace Ellavan.Common.Powershell.Exchange
{
    internal partial class LocalPowershellRunspace : PowershellRunspace
    {
    }
}
