// 147 (Ellavan.Spa.Sit) derives from and uses internal classes of this assembly.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Ellavan.Spa.Sit")]
