/*
 * Holds one imported tree node; parentage is expressed by address strings, not object references.
 */
namespace DBImporter.Models
{
    public class TreeNodeModel
    {        
        public string Name;
        public string Adress;
        public string ParentAdress;
        public string DataPointRefName;
        public string Param0;
        public string Param1;
        public DataPointModel DataPoint;
    }
}
