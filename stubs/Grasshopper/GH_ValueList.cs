// Stand-in for Grasshopper (Grasshopper.Kernel.Special): not the real SDK, only what Penguino uses.
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace Grasshopper.Kernel.Special
{
    public enum GH_ValueListMode
    {
        CheckList,
        DropDown,
        Sequence,
        Cycle,
    }

    public class GH_ValueListItem
    {
        public GH_ValueListItem(string name, string expression)
        {
            Name = name;
            Expression = expression;
        }

        public string Name { get; set; }
        public string Expression { get; set; }
        public bool Selected { get; set; }
    }

    /// <summary>
    /// A free-standing parameter whose data is its selected item's expression.
    /// </summary>
    public class GH_ValueList : GH_Param
    {
        public GH_ValueList()
        {
            Name = "Value List";
            NickName = "List";
        }

        public GH_ValueListMode ListMode { get; set; }

        public List<GH_ValueListItem> ListItems { get; } = new List<GH_ValueListItem>();

        public void SelectItem(int index)
        {
            for (int i = 0; i < ListItems.Count; i++)
                ListItems[i].Selected = i == index;
        }

        protected override object LocalData => ListItems.FirstOrDefault(i => i.Selected)?.Expression;
    }
}
