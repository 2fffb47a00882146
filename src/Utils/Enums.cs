using System;

namespace QuadaRo.AppList.Utils
{
    /// <summary>
    /// The side of the host window that the tab is docked to.
    /// </summary>
    public enum Direction
    {
        Left,
        Top,
        Right,
        Bottom
    }

    /// <summary>
    /// Tab: the panel was opened by a click on the tab; Direct: the host opened it.
    /// </summary>
    public enum OpenDialogType
    {
        Tab,
        Direct
    }

    /// <summary>
    /// Same values as TSApplicationItem.AppStatus.
    /// </summary>
    public enum ItemStatus
    {
        UpToDate = 0,
        New = 1
    }

    [Flags]
    public enum FilterFlag
    {
        ELApps = 1,
        NativeApps = 2,
        OtherApps = 4
    }

    public enum LogLevel
    {
        Error
    }

    public static class FilterFlagHelper
    {
        public static bool IsSet(int options, int flag)
        {
            return (options & flag) == flag;
        }
    }

    public static class Constants
    {
        public const int DefaultFilter = (int)(FilterFlag.ELApps | FilterFlag.NativeApps | FilterFlag.OtherApps);
        public const char DelimiterVersion = '#';
        public const char DelimiterFilter = ';';
        public const char DelimiterSorting = '|';
        public const char DelimiterID = ',';
    }
}
