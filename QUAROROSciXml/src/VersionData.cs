/*
 * Name, version and description strings; GetVersionByName matches on Name.
 */
namespace QUARORO.Sci.Xml
{
    using System;

    public class VersionData
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
    }
}
