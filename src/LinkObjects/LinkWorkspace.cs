/*
 * Wraps one source row, Input, mapping column names to values, and turns it into profile data for
 * the cabinet in ndCabinet. Columns whose names equal a cabinet attribute name become attributes.
 * Companion columns named "<attribute> Description", "<attribute> Type" and "<attribute> Access"
 * supply extra details. Child attributes also need their parent attribute's column in the row.
 * Input and ndCabinet must be set before any derived property is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using zalreTec.NDObjects;
using Serilog;

namespace zalreTec.LinkObjects
{
    internal class LinkWorkspace
    {
        public string pkID { get; set; }
        public void TestLogging()
        {
            Log.Information("Test logging");
        }
        public IDictionary<string, object> Input { get; set; }

        public Cabinet ndCabinet { get; set; }
        public Workspace ndWorkspace { get; set; }

        private List<ProfileAttribute> AttrList;
        /// <summary>
        /// Compares names exactly and case-sensitively. Input keys with no matching cabinet
        /// attribute are skipped, and the order follows the enumeration order of Input.
        /// </summary>
        public List<ProfileAttribute> InputProfileAttributes 
        { 
            get
            {
                if (AttrList == null)
                {
                    List<ProfileAttribute> attr = new List<ProfileAttribute>();
                    foreach (KeyValuePair<string, object> column in Input)
                    {
                        ProfileAttribute match = ndCabinet.Attributes.Where(i => i.Name == column.Key).FirstOrDefault();

                        if (match != null) attr.Add(match);
                    }
                    return attr;
                }
                else return AttrList;
            }
        }

        /// <summary>
        /// An attribute is dropped when its input value is null or its parent is not supplied.
        /// </summary>
        public List<ProfileValue> InputProfileValues
        {
            get
            {
                List<ProfileValue> attr = new List<ProfileValue>();
                foreach (ProfileAttribute column in InputProfileAttributes)
                {
                    ProfileValue match = GetProfileValueFromInput(column);

                    if (match != null) attr.Add(match);
                }
                return attr;
            }
        }

        /// <summary>
        /// Writes one "key: value" line per entry, in dictionary order. For example, Client=42 and
        /// Matter=null give "Client: 42" and "Matter: &lt;NULL&gt;".
        /// </summary>
        public string SerializeInput
        {
            get
            {
                string value = "";
                foreach (KeyValuePair<string, object> el in Input)
                {
                    if (el.Value == null)
                        value = value + el.Key + ": <NULL>" + Environment.NewLine;
                    else
                        value = value + el.Key + ": " + el.Value.ToString() + Environment.NewLine;
                }
                return value;
            }
        }

        /// <summary>
        /// For example, if Matter's Parent holds Client's ID and Input has Client=1001 and
        /// Matter=7, the result has Parent "1001", Key "7" and AttrNum equal to Matter's ID.
        /// Convert.ToInt32 throws if that ID is not numeric.
        /// </summary>
        public ProfileValue GetProfileValueFromInput(ProfileAttribute attr)
        {
            ProfileValue retAttr = new ProfileValue();

            //Check if value is provided in input source
            if (Input[attr.Name] == null) return null;

            //Handle for not-top level attribute
            if (attr.Parent != null)
            {
                //Translate parent from parent ID to parent key
                var parentAttr = InputProfileAttributes.Where(i => i.ID == attr.Parent).FirstOrDefault();

                //Check that the parent attribute has also been provided by the source
                if (parentAttr == null || Input[parentAttr.Name] == null)
                {
                    // The message names the parent when it was matched and otherwise shows the raw
                    // parent ID. Returning null drops this attribute from InputProfileValues.
                    Log.Warning("Profile attribute " + attr.Name + " failed. Parent attribute " 
                        + (parentAttr != null ? parentAttr.Name : Convert.ToString(attr.Parent)) + " was not provided.");
                    return null;
                }

                // The parent is looked up only among attributes present in Input, so a parent
                // column that is absent from the row ends in the warning above.
                retAttr.Parent = Input[parentAttr.Name].ToString();
            }

            //Returned profile attribute now has the correct parent
            retAttr.AttrNum = Convert.ToInt32(attr.ID);
            retAttr.Key = Input[attr.Name].ToString();

            //Finally, pull in the description, type, and access attributes

            retAttr.Description = GetProfileDetails(attr.Name, "Description");
            retAttr.Type = GetProfileDetails(attr.Name, "Type");
            retAttr.Access = new AccessParent();
            // The access text comes from the "<name> Access" column. An absent or null column
            // yields an empty string.
            retAttr.Access.Permissions = ndCabinet.netDocs.ConvertAccessStringToACL(GetProfileDetails(attr.Name, "Access"), null, null);
            // A leading "!" also sets ForcePermissions. An empty access string leaves it false.
            if (GetProfileDetails(attr.Name, "Access").StartsWith("!"))
                retAttr.Access.ForcePermissions = true;

            return retAttr;
        }

        /// <summary>
        /// Looks up a companion column such as "Matter Description". A missing key or a null value
        /// both give "", so callers never receive null.
        /// </summary>
        private string GetProfileDetails(string key, string detail)
        {
            object value = "";

            if (Input.TryGetValue(key + " " + detail, out value) == true)
            {
                if (value == null) return "";
                else return value.ToString();
            }
            else return "";
        }

        //Workspace input keys != workspace attribute keys, so translate
        public List<CustomAttributeV1> ndProfile
        {
            // Skips the workspace number attribute and its parent, if one exists.
            // WorkspaceAttribute itself is dereferenced without a check, so it must be set. Null
            // input values become empty strings.
            get
            {
                List<CustomAttributeV1> retList = new List<CustomAttributeV1>();
                foreach (ProfileAttribute attr in InputProfileAttributes)
                {
                    //Check to see if this attribute is the workspace number attribute or workspace config
                    if (ndCabinet.WorkspaceAttribute.ID == attr.ID || (ndCabinet.WorkspaceAttributeParent != null && ndCabinet.WorkspaceAttributeParent.ID == attr.ID))
                        continue;

                    CustomAttributeV1 ca = new CustomAttributeV1();
                    ca.ID = attr.ID;
                    ca.Description = GetProfileDetails(attr.Name, "Description");
                    ca.Value = Input[attr.Name]?.ToString() ?? "";
                    retList.Add(ca);
                }
                return retList;
            }
        }
    }
}
