/*
 * Pairs an ID with a display name, and ToString returns the name so list controls show it.
 */
namespace EnlaceExtension
{
    public class cmbItem
    {
        public string name;
        public string ID;
        public cmbItem()
        {
        }

        public cmbItem(string ID, string name)
        {
            this.ID = ID;
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
