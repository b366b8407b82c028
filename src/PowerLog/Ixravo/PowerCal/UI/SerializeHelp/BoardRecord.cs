/*
 * Holds a board's content scale text and the records of its items.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Ixravo.PowerCal.UI.SerializeHelp
{
    public class BoardRecord
    {
        /// <summary>
        /// The attribute only tells serializers and designers the default; the property itself
        /// starts as null.
        /// </summary>
        [DefaultValue("100%")]
        public string ContentScalePercent { get; set; }

        public List<BoardItemRecord> BoardItems { get; set; } = new List<BoardItemRecord>();
    }
}
