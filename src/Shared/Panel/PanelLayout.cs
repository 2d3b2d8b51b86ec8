using System;
using System.Collections.Generic;

namespace Pelderia.Shared.Panel
{
    // A section holds a plain list, and a table when its keys are a name and a column joined by a dot.
    public sealed class LayoutSection
    {
        public string Name;
        public readonly List<int> Plain = new List<int>();
        public readonly LayoutTable Table = new LayoutTable();
    }

    public sealed class LayoutTable
    {
        public bool IsEmpty { get { return Lines.Count == 0; } }
        public readonly List<string> Columns = new List<string>();
        public readonly List<LayoutLine> Lines = new List<LayoutLine>();
    }

    // Each cell holds the position of the entry that fills it, or -1 where the line has no such setting.
    public sealed class LayoutLine
    {
        public string Name;
        public int[] Cells;
    }

    public static class PanelLayout
    {
        // Groups the entries by section; sections hold positions, not copies.
        public static List<LayoutSection> Build(IList<LayoutInput> entries)
        {
            var result = new List<LayoutSection>();
            if (entries == null) { return result; }

            // Members are grouped by section first, because a name that recurs is a line only when it occurs at
            // least twice within its own section.
            var bySection = new Dictionary<string, List<int>>(StringComparer.Ordinal);
            var names = new List<string>();
            for (int i = 0; i < entries.Count; i++)
            {
                // A null section is grouped together with the empty one.
                string section = entries[i].Section ?? "";
                List<int> members;
                if (!bySection.TryGetValue(section, out members)) { members = new List<int>(); bySection[section] = members; names.Add(section); }
                members.Add(i);
            }
            names.Sort(CompareSections);
            for (int i = 0; i < names.Count; i++) { result.Add(Arrange(names[i], bySection[names[i]], entries)); }
            return result;
        }

        // Sections that start with a number come first, in the order of that number; the rest follow by name.
        public static int CompareSections(string a, string b)
        {
            int numberA = LeadingNumber(a);
            int numberB = LeadingNumber(b);
            if (numberA != numberB) { return numberA.CompareTo(numberB); }
            return String.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        // A key is "Line.Column" when it has a dot whose two parts are both present; the name keeps anything before
        // the last dot, so keys with several parts name their line by all but the column.
        public static bool TrySplit(string key, out string name, out string column)
        {
            name = "";
            column = "";
            if (String.IsNullOrEmpty(key)) { return false; }
            int dot = key.LastIndexOf('.');
            // Rejects a key with no dot, a leading dot or a trailing dot. "a.b.c" gives line "a.b"
            // and column "c".
            if (dot <= 0 || dot >= key.Length - 1) { return false; }
            name = key.Substring(0, dot);
            column = key.Substring(dot + 1);
            return true;
        }

        // A name is a line of the table only when it occurs twice or more; the columns are kept in the order the
        // lines first show them. Every other entry goes into the plain list.
        private static LayoutSection Arrange(string name, List<int> members, IList<LayoutInput> entries)
        {
            var result = new LayoutSection { Name = name };
            var counts = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int i = 0; i < members.Count; i++)
            {
                string first, second;
                if (TrySplit(entries[members[i]].Key, out first, out second)) { counts.TryGetValue(first, out int seen); counts[first] = seen + 1; }
            }
            var lines = new Dictionary<string, LayoutLine>(StringComparer.Ordinal);
            var joints = new List<KeyValuePair<LayoutLine, KeyValuePair<string, int>>>();
            for (int i = 0; i < members.Count; i++)
            {
                int position = members[i];
                string line, column;
                // The first pass counted every key that splits, so counts[line] always exists
                // here. A name seen only once goes to the plain list.
                if (!TrySplit(entries[position].Key, out line, out column) || counts[line] < 2) { result.Plain.Add(position); continue; }
                if (!result.Table.Columns.Contains(column)) { result.Table.Columns.Add(column); }
                LayoutLine found;
                if (!lines.TryGetValue(line, out found)) { found = new LayoutLine { Name = line }; lines[line] = found; result.Table.Lines.Add(found); }
                joints.Add(new KeyValuePair<LayoutLine, KeyValuePair<string, int>>(found, new KeyValuePair<string, int>(column, position)));
            }
            // Every cell starts at -1, so a column this line never uses reads as "no setting".
            for (int i = 0; i < result.Table.Lines.Count; i++)
            {
                var cells = new int[result.Table.Columns.Count];
                for (int j = 0; j < cells.Length; j++) { cells[j] = -1; }
                result.Table.Lines[i].Cells = cells;
            }
            for (int i = 0; i < joints.Count; i++)
            {
                int column = result.Table.Columns.IndexOf(joints[i].Value.Key);
                // Cells are filled only after all columns are known, so every array already has
                // its full width. When two entries share both line and column, the later one
                // overwrites the earlier.
                joints[i].Key.Cells[column] = joints[i].Value.Value;
            }
            result.Plain.Sort(delegate(int a, int b)
            {
                // Plain entries run from highest Order to lowest; equal orders fall back to the
                // key, ignoring case.
                int order = entries[b].Order.CompareTo(entries[a].Order);
                if (order != 0) { return order; }
                return String.Compare(entries[a].Key, entries[b].Key, StringComparison.OrdinalIgnoreCase);
            });
            return result;
        }

        private static int LeadingNumber(string text)
        {
            // An empty name sorts with the unnumbered ones.
            if (String.IsNullOrEmpty(text)) { return int.MaxValue; }
            int result = 0, i = 0;
            // At most six digits are read, so the value stays within 999999 and cannot overflow;
            // "1234567x" gives 123456. A name without a leading digit gets int.MaxValue, which
            // sorts it after every numbered one.
            while (i < text.Length && i < 6 && Char.IsDigit(text[i])) { result = result * 10 + (text[i] - '0'); i++; }
            return i == 0 ? int.MaxValue : result;
        }
    }
}
