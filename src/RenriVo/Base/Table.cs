/*
 * Contract for data tables: Init loads and reports success, and Destroy releases.
 */
namespace RenriVo.Base
{
    public abstract class Table
    {
        public abstract bool Init();

        public abstract void Destroy();
    }
}
