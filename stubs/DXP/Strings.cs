// Stand-in for the host SDK string list (DXP.IStrings) and its plain implementation.
using System.Collections.Generic;

namespace DXP
{
    public interface IStrings
    {
        int GetCount();
        string GetItem(int index);
    }

    public class ADStrings : IStrings
    {
        private readonly List<string> items = new List<string>();
        public void Add(string value) => items.Add(value);
        public int GetCount() => items.Count;
        public string GetItem(int index) => items[index];
    }
}
