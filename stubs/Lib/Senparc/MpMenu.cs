// Stands in for the menu entities of Senparc.Weixin.MP (not served): the full menu model the admin
// page builds and the button group sent to WeChat (its documented menu JSON). Local code.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Senparc.Weixin.MP.Entities.Menu
{
    public class GetMenuResultFull
    {
        public MenuFull_ButtonGroup menu { get; set; }
    }

    public class MenuFull_ButtonGroup
    {
        public List<MenuFull_RootButton> button { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class MenuFull_RootButton
    {
        public string type { get; set; }
        public string name { get; set; }
        public string key { get; set; }
        public string url { get; set; }
        public string appid { get; set; }
        public string pagepath { get; set; }
        public string media_id { get; set; }
        public List<MenuFull_RootButton> sub_button { get; set; }
    }

    /// <summary>{"button":[…]}: a button with sub_button carries only its name.</summary>
    public class ButtonGroupBase
    {
        public List<MenuFull_RootButton> button { get; set; } = new List<MenuFull_RootButton>();
    }

    public class ButtonGroup : ButtonGroupBase
    {
    }

    public class GetMenuResult
    {
        public ButtonGroupBase menu { get; set; }
    }
}
