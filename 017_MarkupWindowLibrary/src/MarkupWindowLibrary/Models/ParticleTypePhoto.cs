/*
 * Data holder for one particle type photo: ids, URL, active flag, height and width, inheriting
 * BaseValidate.
 */
using System;
using ValvaRex.Validation;

namespace MarkupWindowLibrary.Models
{
    public class ParticleTypePhoto : BaseValidate
    {
        public Int32 ParticleTypePhotoID { get; set; }
        public Int32 ParticleTypeID { get; set; }
        public String PhotoURL { get; set; }
        public Boolean Active { get; set; }
        public Int32 PhotoHeight { get; set; }
        public Int32 PhotoWidth { get; set; }
    }
}
