/*
 * Four serializable structs, each wrapping a single byte field with sequential layout, giving
 * one-byte values their own distinct types instead of plain bytes.
 */
using System.Runtime.InteropServices;

namespace Fennelia.Cartography
{
    [System.Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CartographyDecorationReference
    {
        public byte value;
    }
    
    [System.Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CartographyEffectReference
    {
        public byte value;
    }
    
    [System.Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CartographyRoadReference
    {
        public byte value;
    }
    
    [System.Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CartographyStandaloneDecorationReference
    {
        public byte value;
    }
}
