using System;

namespace ControlServiceUI
{
    /// <summary>
    /// One installed version of a program: its file version and the path of its .exe.
    /// </summary>
    public class SoftwareInfo
    {
        public required Version Version { get; set; }
        public required string Path { get; set; }
    }
}
