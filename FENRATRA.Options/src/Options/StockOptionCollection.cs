/*
 * Keeps options sorted ascending by strike, one per strike, so puts and calls need separate
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FENRATRA.Options
{
    [Guid("7DB27C26-2754-454d-9A09-25709C102FBE")]
    [ComDefaultInterface(typeof(IStockOptionCollection))]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class StockOptionCollection : SortedList<float, StockOption>, IStockOptionCollection
    {
        public void Add(StockOption option)
        {
            // Options with a strike already present are skipped
            if (ContainsKey(option.Strike))
            {
                return;
            }
            // Only reached for a new strike, so the base Add never meets a duplicate key.
            base.Add(option.Strike, option);
        }
    }
}
