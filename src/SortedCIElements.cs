/*
 * Holds three lists, for sorted elements, switch sections and double switches; it does no sorting
 * itself.
 */
using System.Collections.Generic;

namespace 线路绘图工具
{
    class SortedCIElements
    {
        /// <summary>
        /// The getters hand out these same list instances, so callers fill and read them in place;
        /// none is ever replaced.
        /// </summary>
        private List<GraphicElement> sortedElements_ = new List<GraphicElement>();
        private List<SwitchSection> switchSections_ = new List<SwitchSection>();
        private List<RailSwitch> doubleSwitches_ = new List<RailSwitch>();

        public List<GraphicElement> SortedElements
        {
            get
            {
                return sortedElements_;
            }
        }

        public List<SwitchSection> SwitchSections
        {
            get
            {
                return switchSections_;
            }
        }

        public List<RailSwitch> DoubleSwitches
        {
            get
            {
                return doubleSwitches_;
            }
        }
    }
}
