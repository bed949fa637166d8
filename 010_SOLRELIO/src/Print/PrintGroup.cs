using System.Collections.Generic;

using SOLRELIO.Data;


namespace SOLRELIO.Print
{
    /// <summary>
    /// A group of printable data.
    /// </summary>
    public class PrintGroup
    {

        #region Data Members

        /// <summary>
        /// The constructor does not create subGroup, so it stays null until a caller sets it, and
        /// hasSubGroup is not kept in step with it by this class.
        /// </summary>
        public List<PrintGroup> subGroup;
        public bool hasSubGroup;

        #endregion

        /// <summary>
        /// Initializes a new instance of the PrintGroup class.
        /// </summary>
        public PrintGroup()
        {
            // Children starts as an empty list so callers can add to it without a null check,
            // though its setter still allows null.
            Children = new List<IPrintable>();
        }

        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        /// <value>The name of the group.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the label of the group.
        /// </summary>
        /// <value>The label name.</value>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the children that this group owns.
        /// </summary>
        /// <value>The children.</value>
        public List<IPrintable> Children { get; set; }
    }
}
