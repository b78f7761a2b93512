/*
 * Declares an internal Tatami class with no fields and an empty constructor.
 */
namespace IxbeZo.CadLib
{
    class Tatami
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Tatami()
        {
        }
    }
}
