/*
 * Holds the classes that Newtonsoft.Json fills from API responses: matters with their option and
 * date custom fields, matter types, and a list of recent matter events. JsonProperty attributes
 * tie the wire names to the C# names, so renaming a C# property leaves deserialization working,
 * while changing an attribute string stops that field from being filled.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;

namespace zalreTec
{
    public class MatterCL
    {
        [JsonProperty("guid")]
        public string GUID { get; set; }

        [JsonProperty("matterNumber")]
        public string MatterNumber { get; set; }

        /// <summary>
        /// The JSON title field lands in Description, not in a property named Title.
        /// </summary>
        [JsonProperty("title")]
        public string Description { get; set; }

        [JsonProperty("optionUCDFs")]
        public MatterOptions Options { get; set; }

        [JsonProperty("dateUCDFs")]
        public MatterDates Dates { get; set; }

        /// <summary>
        /// This property and MatterType, Access and MatterTemplate have no attribute, so Json.NET
        /// matches them by their own names, case-insensitively.
        /// </summary>
        public DataRow mapping { get; set; }

        [JsonProperty("contactOfficeName")]
        public string ContactOffice { get; set; } //workgroup

        [JsonProperty("matterTypeGuid")]
        public string MatterTypeGuid { get; set; } //matter type - practice area

        public string MatterType { get; set; } //matter type - practice area

        public string Access { get; set; }
        public string MatterTemplate { get; set; } //practice template selection.

    }

    public class MatterDates
    {
        /// <summary>
        /// DateTime is not nullable, so a missing CLOSED key leaves DateTime.MinValue, while an
        /// explicit JSON null makes Json.NET throw.
        /// </summary>
        [JsonProperty("CLOSED")]
        public DateTime Closed { get; set; }

        [JsonProperty("OPEN")]
        public DateTime Open { get; set; }
    }

    public class MatterOptions
    {
        /// <summary>
        /// Keys are the uppercase field codes inside the optionUCDFs object.
        /// </summary>
        [JsonProperty("CSORT")]
        public string Client { get; set; }

        [JsonProperty("LGDIV")]
        public string LegalDivision { get; set; }
    }

    public class MatterType
    {
        [JsonProperty("guid")]
        public string GUID { get; set; }

        [JsonProperty("parentGuid")]
        public string ParentGUID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

    }

    /// <summary>
    /// Internal, unlike the classes around it, so only this assembly can use it; it wraps the types
    /// array of a response.
    /// </summary>
    class MatterTypeList
    {
        [JsonProperty("types")]
        public List<MatterType> Types { get; set; }
    }

    public class RecentEventsList
    {

        /// <summary>
        /// list of entity objects, one per matter event
        /// </summary>
        [JsonProperty("entities")]
        public List<Entity> Entities { get; set; }
    }

    /// <summary>
    /// One item of the entities array; GUID is filled from matterGuid, and EventDate has the same
    /// null rule as the MatterDates fields.
    /// </summary>
    public class Entity
    {
        /// <summary>
        /// the matter guid
        /// </summary>
        [JsonProperty("matterGuid")]
        public string GUID { get; set; }

        /// <summary>
        /// return the descriptive data from object
        /// </summary>
        [JsonProperty("eventDescription")]
        public string EventDescription { get; set; }

        /// <summary>
        /// date of the request / matter creation
        /// </summary>
        [JsonProperty("eventDate")]
        public DateTime EventDate { get; set; }

    }
}
