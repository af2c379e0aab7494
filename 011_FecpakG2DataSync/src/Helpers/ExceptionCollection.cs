/*
 * Exception that gathers other exceptions under one message. AddException appends to the list that
 * the constructor starts empty, and ToString prints every item with its chain of inner exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace FecpakG2DataSync.Helpers
{
    public class ExceptionCollection : Exception
    {
        public List<Exception> Exceptions { get; set; }

        public ExceptionCollection(string message)
            : base(message)
        {
            this.Exceptions = new List<Exception>();
        }

        public void AddException(Exception ex)
        {
            this.Exceptions.Add(ex);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("------------Exception Collection: {0}------------", this.Message));
            foreach (Exception ex in this.Exceptions)
            {
                sb.AppendLine("------------Exception Collection Item------------");
                Exception exInner = ex;
                // Walks down InnerException until null, so an item with one inner exception prints
                // the item, a separator, the inner exception and another separator.
                while (exInner != null)
                {
                    sb.AppendLine(exInner.ToString());
                    exInner = exInner.InnerException;
                    sb.AppendLine("------------------------");
                }
            }
            return sb.ToString();
        }
    }
}
