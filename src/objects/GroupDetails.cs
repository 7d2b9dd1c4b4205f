/*
 * Plain data holder for one group, with all five values passed to the constructor as strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace NiftyHelper.objects
{ 
    public class GroupDetails
    {
        public string GroupID { get; set; }
        public string GroupName { get; set; }
        public string Picture { get; set; }
        /// <summary>
        /// Order and Hidden are kept as raw strings; nothing here parses them.
        /// </summary>
        public string Order { get; set; }
        public string Hidden { get; set; }

        public GroupDetails(string groupID, string groupName, string picture, string order, string hidden) 
        {
            GroupID = groupID; GroupName = groupName; Picture = picture; Order = order; Hidden = hidden;
        }
    }
}
