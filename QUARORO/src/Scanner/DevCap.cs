/*
 * Describes device capabilities. Each DevCap records one capability's type, whether the device has
 * it, whether it can be used now, and a free-text detail. DevCapCollection keeps these records in
 * a list that is looked up by capability type.
 */
using System;
using System.Collections.Generic;

namespace QUARORO.Scanner
{
    public class DevCap
    {
        public DevCapType Id
        {
            get { return _capId; }
            set { _capId = value; }
        }

        public bool Available
        {
            get { return _isAvailable; }
            set { _isAvailable = value; }
        }

        public bool Exists
        {
            get { return _isExists; }
            set { _isExists = value; }
        }

        public string Detail
        {
            get { return _detail; }
            set { _detail = value; }
        }

        private DevCapType _capId = DevCapType.None;
        private bool _isAvailable = false;
        private bool _isExists = false;
        private string _detail = string.Empty;
    }

    public class DevCapCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// Looks up by position, using the enum's integer value as the list index, so items must be
        /// added in the same order as the DevCapType values. A position past the end throws.
        /// </summary>
        public DevCap this[DevCapType index]
        {
            get
            {
                return (DevCap)this.List[(Int32)index];
            }
        }

        public int Add(DevCap item)
        {
            return List.Add(item);
        }

        public void Insert(int index, DevCap value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Indexes at or past Count are ignored instead of throwing.
        /// </summary>
        public void Remove(int index)
        {
            if (List.Count > index)
            {
                List.RemoveAt(index);
            }
        }

        public void RemoveAllParams()
        {
            List.Clear();
        }
    }
}
