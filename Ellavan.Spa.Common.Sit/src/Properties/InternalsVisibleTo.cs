// 147 (Ellavan.Spa.Sit) and its SharePoint Online fork 126 (Ellavan.O365.Spa.Sit) derive from and use
// internal classes of this assembly.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Ellavan.Spa.Sit")]
[assembly: InternalsVisibleTo("Ellavan.O365.Spa.Sit")]
