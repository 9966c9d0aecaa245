/*
 * Registers the mod and builds its displayed name and description from unit_number at five riders
 * per unit, so 16 gives 80 per bus, 640 per train and 480 per metro.
 */
using ICities;
using UnityEngine;
namespace SuperBigTransport
{
    public class Mod : IUserMod
    {
        /// <summary>
        /// Both arrival handlers compare the lengths of unit chains against this value.
        /// </summary>
        public const int unit_number = 16;
        public string Name
        {
            get
            {
                return "【SB】" + "超级客运" + (unit_number * 5).ToString() + "人版 | SuperBigTransport " + (unit_number * 5).ToString();
            }
        }
        public string Description
        {
            get
            {
                return "公交车容量改为" + (unit_number * 5).ToString() + "，火车改为" + (unit_number * 5 * 8).ToString() + ",地铁改为" + (unit_number * 5 * 6).ToString();
            }
        }
    }
}
