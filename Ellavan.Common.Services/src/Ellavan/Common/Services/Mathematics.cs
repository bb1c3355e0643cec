/*
 * Returns x mod m in 0..m-1 for positive m: Module(-7, 3) = (-1 + 3) % 3 = 2.
 */
using System.Dynamic;

namespace Ellavan.Common.Services
{
    public static class Mathematics
    {
        public static int Module(int x, int m)
        {
            int r = x%m;
            return (r + m)%m;
        }
    }
}
