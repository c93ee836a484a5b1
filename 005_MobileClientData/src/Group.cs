namespace MobileClient.Data
{
    /// <summary>
    /// This class represents a group of rows. This group can be sorted and used within the BaseList Adapter.
    /// </summary>
    public class Group
    {
        /// <summary>
        /// The group's content; this is used as the displayed text later on.
        /// This parameter is optional; it can be null.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The group begins at this index of the table; counting starts with zero.
        /// !!!EXAMPLE: The group will begin at Offset == 2!!!
        /// | HEADER |  * Firstname   |  * Group    |
        /// | int ID | string(Text)!  | string(Group entry)!      |
        /// |  -1    |  -1            |  -1         |
        /// |  0  {  | John           | Cars        |---Count == 4
        /// |  1  |  | Jane           | Cars        |
        /// |  2  <  | Anne           | Bikes!!     |!!!<
        /// |  3  {  | Wallace        | Cars (ioio) |
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// The group contains this amount of rows. The rows are GROUPED BY.
        /// !!!EXAMPLE: The group will contain 4 Rows.!!!
        /// | HEADER |  * Firstname   |  * Group    |
        /// | int ID | string(Text)!  | string(Group entry)!      |
        /// |  -1    |  -1            |  -1         |
        /// |  0  {  | John           | Cars        |---Count == 4
        /// |  1  |  | Jane           | Cars        |
        /// |  2  |  | Anne           | Cars        |
        /// |  3  {  | Wallace        | Cars        |
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Creates a new group of tabular data.
        /// </summary>
        /// <param name="name">Create a group instance with this name.</param>
        /// <param name="offset">Create a group instance with this offset.</param>
        /// <param name="length">Create a group instance with this length.</param>
        public Group(string name, int offset, int length)
        {
            // Offset and Count are not checked against the table, so a group may point past the
            // end or have a negative length.
            Name = name;
            Offset = offset;
            // Count is the number of rows from Offset onward, so the group covers rows Offset to
            // Offset + Count - 1; Offset 2 with Count 3 covers rows 2, 3 and 4.
            Count = length;
        }
    }
}
