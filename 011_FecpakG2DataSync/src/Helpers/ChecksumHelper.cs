/*
 * Builds text checksums. CreateChecksum<T> serializes a collection to JSON through
 * ShouldSerializeContractResolver, which drops [Key] properties, lowercases property names and
 * sorts them, so the same records hash alike whatever their key values or declaration order. The
 * string path then lowercases the JSON, encodes it as ASCII, runs it through MD5 and writes the
 * digest as uppercase hex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Helpers
{
    public class ChecksumHelper
    {
        public static string CreateChecksum<T>(IEnumerable<T> data)
        {
            return CreateHash(Newtonsoft.Json.JsonConvert.SerializeObject(data, new JsonSerializerSettings { ContractResolver = ShouldSerializeContractResolver.Instance }));
        }

        /// <summary>
        /// Hashes raw bytes directly, without the lowercasing that the string path applies.
        /// </summary>
        public static string CreateChecksum(byte[] sourceBytes)
        {
            return CreateHash(sourceBytes);
        }

        public static string CreateHash(string sSourceData)
        {
            // Lowercasing makes the hash ignore case, so "ABC" and "abc" match; Encoding.ASCII
            // turns characters outside ASCII into '?'.
            sSourceData = sSourceData.ToLower();
            var tmpSource = Encoding.ASCII.GetBytes(sSourceData);
            return CreateHash(tmpSource);
        }

        public static string CreateHash(byte[] sourceBytes)
        {
            var source = ByteArrayToHexString(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(sourceBytes));
            if (source == null)
                source = string.Empty;

            return source;
        }

        private static string ByteArrayToHexString(byte[] arrInput)
        {
            var strOutput = new StringBuilder(arrInput.Length);
            for (int i = 0; i < arrInput.Length - 1; i++)
            {
                // X2 writes a byte as two uppercase hex digits, for example 10 becomes "0A".
                strOutput.Append(arrInput[i].ToString("X2"));
            }
            return strOutput.ToString();
        }
    }

    public class ShouldSerializeContractResolver : DefaultContractResolver
    {
        public static readonly ShouldSerializeContractResolver Instance = new ShouldSerializeContractResolver();

        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            property.ShouldSerialize =
                instance =>
                {
                    // Looks up the runtime type's property of the same name at each serialization;
                    // a property marked [Key] is skipped, and a member with no matching property
                    // is kept.
                    var t = instance.GetType().GetProperty(member.Name);
                    return t == null || t.GetCustomAttributes(typeof(KeyAttribute), false).Any() == false;
                };

            // Names are lowercased here before CreateProperties sorts them, so the order follows
            // the lowercased names.
            property.PropertyName = property.PropertyName.ToLower();

            return property;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            // Sorting fixes the property order, so reordering declarations in a class does not
            // change its checksum.
            return base.CreateProperties(type, memberSerialization).OrderBy(p => p.PropertyName).ToList();
        }
    }
}
