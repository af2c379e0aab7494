/*
 * Product record with a required AgentId and a SortOrder that, unlike in Breed or Country, is not
 * nullable. The boolean flags are independent, so one product may set several of them at once.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class Product
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public int Id { get; set; }
        public string Name { get; set; }
        public bool CysavelOnly { get; set; }
        public int AgentId { get; set; }
        public Boolean IsDrenchSmart { get; set; }
        public Boolean IsBsr { get; set; }
        public Boolean IsDayOne { get; set; }
        public Boolean IsFecpak { get; set; }
        public int SortOrder { get; set; }
    }
}
