/*
 * Pairs a JSON array with a position starting at -1.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;

namespace CheckoutCore.DataHandlers
{
    public class RepeatLoop
    {
        public JArray Data;
        public Int32 Index = -1;
    }
}
