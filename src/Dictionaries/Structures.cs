/*
 * DataObjectFlag values are single bits, so they combine: SaveInResources plus Preload is 3.
 */
using System;

namespace Elrolix.Dictionaries
{
    [Flags]
    internal enum DataObjectFlag
    {
        SaveInResources                 = 1 << 0,
        Preload                         = 1 << 1,
    }
    
    internal enum DataObjectType
    {
        Image   = 1,
        UIObject   = 2,
    }
}
