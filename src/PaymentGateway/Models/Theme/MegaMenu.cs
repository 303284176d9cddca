/*
 * Menu tree: MegaMenu holds the top-level MainMenu items, and each item has a list of user types
 * and a list of ChildMenu items, which can nest further. The constructors create every list, so
 * none is null unless a caller later sets it to null.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace PaymentGateway.Models.Theme
{
    public class MegaMenu
    {
        public MegaMenu()
        {
            MainMenu = new List<MainMenu>();
        }
        public List<MainMenu> MainMenu { get; set; }
    }
    public class MainMenu
    {
        public MainMenu(params Shared.Models.Enum.UserType[] userTypes)
        {
            ChildMenu = new List<ChildMenu>();
            AllowedUsers = new List<Shared.Models.Enum.UserType>();
            // With params, a call with no arguments gives an empty array; null arrives only when
            // passed explicitly, and AddRange would throw on it.
            if (userTypes != null)
            {
                AllowedUsers.AddRange(userTypes);
            }
        }
        public string DisplayText { get; set; }
        public string Id { get; set; }
        public string DesktopClass { get; set; }
        public string MobileClass { get; set; }
        public List<Shared.Models.Enum.UserType> AllowedUsers { get; set; }
        public List<ChildMenu> ChildMenu { get; set; }
    }
    /// <summary>
    /// Inherits MainMenu, so a child item can hold its own nested children.
    /// </summary>
    public class ChildMenu : MainMenu
    {
        public ChildMenu(params Shared.Models.Enum.UserType[] userTypes) : base(userTypes)
        {

        }
        public string Link { get; set; }
    }
}
