/*
 * Stores an enum value of type T and exposes it as a numeric Id and a case-insensitive Name, both
 * backed by one field.
 */
using System;

namespace TopDown.Database
{
    public class Reference<T>
    {
        T enm;

        public Reference(T enm)
        {
            this.enm = enm;
        }

        protected Reference() { }

        public virtual int Id
        {
            get { return Convert.ToInt32(enm); }
            // Enum.Parse accepts the number as text, so setting Id to 2 stores the value 2 as T.
            set { enm = (T)Enum.Parse(typeof(T), value.ToString(), true); }
        }

        public virtual string Name
        {
            get { return enm.ToString(); }
            set { enm = (T)Enum.Parse(typeof(T), value, true); }
        }

        public virtual T Value
        {
            get { return enm; }
            set { enm = value; }
        }
    }
}
