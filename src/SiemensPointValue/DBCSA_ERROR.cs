/*
 * Lists the five result codes in the DBCSA_ERROR enum, whose XML type name is placed under the
 * tempuri.org namespace.
 */
using System.Xml.Serialization;

namespace BradaLia.SiemensPointValue {
   [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
   public enum DBCSA_ERROR {

      DBCSA_OK,

      DBCSA_NO_ACCESS,

      DBCSA_NO_LICENSE,

      DBCSA_PENDING,

      DBCSA_FAIL,
   }
}
