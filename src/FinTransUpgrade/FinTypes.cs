/*
 * Models an XML document that maps each debit type to the credit types listed under it, and
 * converts it to and from XML strings and files by delegating to the generic Serializer. The root
 * FinTypes holds FinType entries, each with a DebitType attribute and a CreditTypes list of
 * CreditType items carrying a Type attribute. Both attribute setters trim their input.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Amlib.XMLSerializer;

namespace FinTransUpgrade
{
    [System.Serializable]
    [XmlRoot("FinTypes", Namespace = "", IsNullable = false)]
    public class FinTypes
    {
        private List<FinType> finTypes;


        public FinTypes()
        {
            finTypes = new List<FinType>();
        }

        /// <summary>
        /// FinType entries sit directly under the root as repeated elements with no wrapper
        /// element, unlike credit types.
        /// </summary>
        [XmlElement("FinType", typeof(FinType))]
        public List<FinType> FinType
        {
            get
            {
                return finTypes;
            }
            set
            {
                finTypes = value;
            }
        }

        public static FinTypes FromXml(string Xml)
        {
            return Serializer<FinTypes>.FromXml(Xml);
        }

        public static void WriteXml(FinTypes finTypes, string Path)
        {
            Serializer<FinTypes>.Save(finTypes, Path);
        }

        public static string ToXml(FinTypes finTypes)
        {
            return Serializer<FinTypes>.ToXml(finTypes);
        }

        public static FinTypes ReadXml(string Path)
        {
            return Serializer<FinTypes>.Load(Path);
        }
    }

    public class FinType
    {
        private string debitType;
        private List<CreditType> creditTypes;


        public FinType()
        {
            debitType = string.Empty;
            creditTypes = new List<CreditType>();
        }

        [XmlAttribute]
        public string DebitType
        {
            get
            {
                return debitType;
            }
            set
            {
                // Surrounding whitespace is removed, so " CASH " is stored as "CASH"; a null value
                // makes Trim throw.
                debitType = value.Trim();
            }
        }

        /// <summary>
        /// Written as one CreditTypes element wrapping a CreditType element per entry.
        /// </summary>
        [XmlArray("CreditTypes")]
        [XmlArrayItem("CreditType", typeof(CreditType))]
        public List<CreditType> CreditTypes
        {
            get
            {
                return creditTypes;
            }
            set
            {
                creditTypes = value;
            }
        }

    }

    public class CreditType
    {
        private string type;

        public CreditType()
        {
            type = string.Empty;
        }

        [XmlAttribute]
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                // Same trimming rule as DebitType.
                type = value.Trim();
            }
        }
    }
}
