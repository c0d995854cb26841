using System;
using SD = SaiNode.Schema.SD;

namespace Zalvazo.ProfileControl.StoredProfiles
{
    /// <summary>
    /// Finds the parts of a profile document that a stored profile is made from.
    /// </summary>
    public static class ProfileParts
    {
        /// <summary>
        /// Returns the profile's controller whose Guid is controllerGuid, else null.
        /// </summary>
        public static SD.Controller FindController(SD.Profile profile, Guid controllerGuid)
        {
            // Children that are not controllers are skipped, and the first controller with a
            // matching Guid wins. A null profile throws NullReferenceException from the foreach.
            foreach (SaiNode.Base child in profile)
            {
                SD.Controller controller = child as SD.Controller;
                if (controller != null && controller.Guid == controllerGuid)
                    return controller;
            }
            return null;
        }

        /// <summary>
        /// Returns the profile's command list, else null.
        /// </summary>
        public static SD.CommandList FindCommandList(SD.Profile profile)
        {
            // as gives null both when no child has the tag and when the tagged child is of another
            // type.
            return profile.FindChild(SD.CommandList.StaticTag) as SD.CommandList;
        }

        /// <summary>
        /// Returns the controller's shift list, else null.
        /// </summary>
        public static SD.ShiftList FindShiftList(SD.Controller controller)
        {
            return controller.FindChild(SD.ShiftList.StaticTag) as SD.ShiftList;
        }

        /// <summary>
        /// Returns the controller's control list, else null.
        /// </summary>
        public static SD.ControlList FindControlList(SD.Controller controller)
        {
            return controller.FindChild(SD.ControlList.StaticTag) as SD.ControlList;
        }
    }
}
