/*
 * Wraps a dictionary of shield items keyed by int, storing the caller's dictionary itself rather
 * than a copy.
 */
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.Ui
{
    public class ShopShieldData
    {
        public Dictionary<int, ShopShieldItem> items;

        public ShopShieldData(Dictionary<int, ShopShieldItem> items)
        {
            this.items = items;
        }
    }
}
