/*
 * Contract for data objects that expose a settable integer Id.
 */
using System;

namespace LorvaTec.Shared.Data
{
    public interface IDataClass
    {
        Int32 Id { get; set; }
    }
}
