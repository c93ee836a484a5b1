/*
 * Tests DataTable built from a ListReader: loading columns and rows, tracking each row's Added,
 * Modified and Deleted state until changes are applied, keeping row values lined up when columns
 * change, grouping rows, and raising collection change events.
 */
using System.Collections.Generic;
using System.Linq;
using MobileClient.Data;
using MobileClient.Data.Observable;
using Xunit;

namespace MobileClient.Data.Tests
{
    public class DataTableTests
    {
        /// <summary>
        /// Groups each row under the first letter of its Name; a name that is empty would make
        /// Substring throw.
        /// </summary>
        class FirstLetter : IDataGroupGenerator
        {
            public string GetGroupName(DataRow row) => ((string)row["Name"]).Substring(0, 1);
        }

        [Fact]
        public void TableLoadsSchemaAndRowsFromReader()
        {
            var table = new DataTable(ListReader.People("Ann", "Bob"));

            Assert.Equal(new[] { "Name", "Age" }, table.Columns.Select(c => c.ColumnName));
            Assert.Equal(new[] { DataType.Text, DataType.Integer }, table.Columns.Select(c => c.DataType));
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Bob", table.Rows[1]["Name"]);
            // Bob is the second name, so ListReader.People gives him age 1, read here through the
            // column object instead of the column name.
            Assert.Equal(1L, table.Rows[1][table.Columns["Age"]]);
            Assert.All(table.Rows, row => Assert.Equal(DataRowState.Unchanged, row.State));
        }

        [Fact]
        public void ChangedRowsAreReportedUntilApplied()
        {
            var table = new DataTable(ListReader.People("Ann", "Bob", "Cid"));
            var (ann, bob) = (table.Rows[0], table.Rows[1]);
            var changed = new List<string>();
            // Only Ann's row is watched, so the events come only from her Name change.
            ann.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            var added = table.NewRow();
            added["Name"] = "Dan";
            table.Rows.Add(added);
            ann["Name"] = "Anna";
            table.Rows.Remove(bob);

            Assert.Equal(DataRowState.Added, added.State);
            Assert.Equal(DataRowState.Modified, ann.State);
            Assert.Equal(DataRowState.Deleted, bob.State);
            Assert.Equal("Anna", ann["Name"]);
            // The old version keeps the loaded value until the changes are applied.
            Assert.Equal("Ann", ann["Name", RowVersion.Old]);
            // Adding Dan and removing Bob raise nothing on Ann, so exactly one property change is
            // seen.
            Assert.Single(changed);
            Assert.Equal(new[] { added }, table.Rows.GetAddedRows());
            Assert.Equal(new[] { ann }, table.Rows.GetModifiedRows());
            Assert.Equal(new[] { bob }, table.Rows.GetDeletedRows());

            foreach (var row in new[] { added, ann, bob })
                table.Rows.SetChangesApplied(row);

            Assert.Equal(DataRowState.Unchanged, ann.State);
            // Applying the changes makes the current value the new old value.
            Assert.Equal("Anna", ann["Name", RowVersion.Old]);
            Assert.Empty(table.Rows.GetAddedRows().Concat(table.Rows.GetModifiedRows()).Concat(table.Rows.GetDeletedRows()));
        }

        [Fact]
        public void ColumnAddedAndRemovedWhileRowsExistKeepsValuesAligned()
        {
            var table = new DataTable(ListReader.People("Ann", "Bob"));
            var bob = table.Rows[1];
            // The removed row is kept as a deleted row, and the column changes below have to reach
            // it too.
            table.Rows.Remove(table.Rows[0]);

            table.Columns.Add(new DataColumn("City", DataType.Text));
            bob["City"] = "Oslo";
            table.Columns.Remove(table.Columns["Name"]);

            // Name was removed and City added, so Bob holds two values, Age and City, each still
            // under its own column.
            Assert.Equal(2, bob.Count);
            Assert.Equal(1L, bob["Age"]);
            Assert.Equal("Oslo", bob["City"]);
            // The deleted row lost Name and gained City as well, so it also holds two values.
            Assert.Equal(2, table.Rows.GetDeletedRows()[0].Count);
        }

        [Fact]
        public void RowsAreGroupedIntoConsecutiveGroups()
        {
            var table = new DataTable("People");

            table.Load(ListReader.People("Ann", "Amy", "Bob", "Al"), true, new FirstLetter(), null);

            // Grouping follows row order, so Al starts a new A group after Bob: Ann and Amy at
            // offset 0 with 2 rows, Bob at 2 with 1, Al at 3 with 1.
            Assert.Equal(new[] { "A", "B", "A" }, table.Groups.Select(g => g.Name));
            Assert.Equal(new[] { 0, 2, 3 }, table.Groups.Select(g => g.Offset));
            Assert.Equal(new[] { 2, 1, 1 }, table.Groups.Select(g => g.Count));
            Assert.Same(table.Rows[1], table.Groups[0][1]);
            // Group indexes are relative to the group's offset, so row 3 is index 0 of the third
            // group.
            Assert.Same(table.Rows[3], table.Groups[2][0]);
        }

        [Fact]
        public void CollectionChangedIsRaisedForAddAndReplace()
        {
            var table = new DataTable(ListReader.People("Ann"));
            var ann = table.Rows[0];
            var (first, second) = (table.NewRow(), table.NewRow());
            var events = new List<DataNotifyCollectionChangedEventArgs>();
            table.Rows.CollectionChanged += (s, e) => events.Add(e);

            // Appended after Ann, so the Add event reports index 1.
            table.Rows.Add(first);
            // Setting an existing index replaces Ann, so the event carries both the old and the
            // new row.
            table.Rows[0] = second;

            Assert.Equal(DataNotifyCollectionChangedAction.Add, events[0].Action);
            Assert.Same(first, events[0].NewItem);
            Assert.Equal(1, events[0].Index);
            Assert.Equal(DataNotifyCollectionChangedAction.Replace, events[1].Action);
            Assert.Same(ann, events[1].OldItem);
            Assert.Same(second, events[1].NewItem);
            Assert.Equal(0, events[1].Index);
            Assert.Equal(2, events.Count);
        }
    }
}
