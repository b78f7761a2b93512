/*
 * Declares an empty public class with no members.
 */
using System.Windows.Xps;

namespace IxbeZo.Data
{
    public class Cadview
    {
    }
}
