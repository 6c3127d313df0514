/*
 * Defines sequential-layout structs for passing console font data to native code: a font index and
 * its cell size as 16-bit X and Y.
 */
using System;
using System.Runtime.InteropServices;

namespace DalveVan.UI.Views
{
    /// <summary>
    /// 双音管家命令行的字体大小设置-结构体0
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CONSOLE_FONT
    {
        public UInt32 index;
        public COORD dim;
    };

    /// <summary>
    /// 双音管家命令行的字体大小设置-结构体1
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COORD
    {
        public UInt16 X;
        public UInt16 Y;
    };
}
