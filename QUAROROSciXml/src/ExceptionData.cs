/*
 * Keeps every exception field as a string; SolveVik.CreateExceptionData writes Number as hex and
 * brackets Level and Code.
 */
namespace QUARORO.Sci.Xml
{
    using System;

    public class ExceptionData
    {
        public string Number { get; set; }

        public string Level { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public string Action { get; set; }
    }
}
