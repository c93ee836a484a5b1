using System.Collections.Generic;
using System.Linq;

namespace PAClientShared
{
    public partial class ClientShared
    {
        /// <summary>The device's text messages holding the text, whatever its case, in all its circles, newest first.</summary>
        public List<PaQueryResultEntry> SearchMessages(string text)
        {
            return FendaDors.Values.SelectMany(host => host.FindMessages(text)).OrderByDescending(e => e.paqre_SentUTC).ToList();
        }
    }
}
