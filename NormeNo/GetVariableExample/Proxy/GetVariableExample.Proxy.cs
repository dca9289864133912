/*
 * A partner-side state with no fields, so copying and binary serialization have nothing to carry:
 * Clone gives a new empty instance via CopyTo, Serialize writes nothing, and Deserialize hands
 * back the receiver unchanged.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Attributes;

namespace NormeNo.GetVariableExample.Proxy
{
    /// <summary>
    /// GetVariableExample State, as the service's partners see it
    /// </summary>
    [DataContract(Namespace = "http://www.normeno.com/2008/12/getvariableexample.html")]
    [XmlRoot(Namespace = "http://www.normeno.com/2008/12/getvariableexample.html", ElementName = "GetVariableExampleState")]
    public class GetVariableExampleState : IDssSerializable, ICloneable
    {
        public virtual void CopyTo(IDssSerializable target)
        {
            // The cast throws InvalidCastException when target is not a GetVariableExampleState;
            // past that check there is nothing to copy.
            GetVariableExampleState typedTarget = (GetVariableExampleState)target;
        }

        public virtual object Clone()
        {
            GetVariableExampleState cloneInstance = new GetVariableExampleState();
            this.CopyTo(cloneInstance);
            return cloneInstance;
        }

        public virtual void Serialize(BinaryWriter writer)
        {
        }

        public virtual object Deserialize(BinaryReader reader)
        {
            // Nothing is read, so the reader's position is left where it was.
            return this;
        }
    }
}
