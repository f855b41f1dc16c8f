/*
 * Describes one object set's version as a serializable value holding the set type, version number,
 * row count and highest record id. Members are written under one-letter data-contract names, and
 * IsValid checks that both counts are usable.
 */
using System;
using System.Runtime.Serialization;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;


namespace VALNEVIK.Huxley.ApplicationServices.Core
{
   [Serializable]
   [DataContract(Name = "OSV", Namespace = "")]
   public class ObjectSetVersion : IObjectSetVersion
   {
      /// <summary>
      /// Row count starts at -1 while the version and max record id start at 0, so a set built this
      /// way fails IsValid until a real count is supplied.
      /// </summary>
      public ObjectSetVersion(SetType setType) : this(setType, 0, -1, 0)
      {
      }
       
      public ObjectSetVersion(SetType setType, ulong setVersion, int setRowCount, int setMaxRecordId = 0)
      {
         SetType = setType;
         SetVersion = setVersion;
         SetRowCount = setRowCount;
         SetMaxRecordId = setMaxRecordId;
      }

      /// <summary>
      /// EmitDefaultValue false leaves zero or default values out of the serialized form; a row
      /// count of -1 is not a default, so it is still written.
      /// </summary>
      [DataMember(Name = "S", EmitDefaultValue = false)]
      public SetType SetType { get; private set; }

      [DataMember(Name = "V", EmitDefaultValue = false)]
      public ulong SetVersion { get; private set; }

      [DataMember(Name = "C", EmitDefaultValue = false)]
      public int SetRowCount { get; private set; }
     
      [DataMember(Name = "I", EmitDefaultValue = false)]
      public int SetMaxRecordId { get; private set; }

      public bool IsValid()
      {
         // Both counts must be zero or more: (rowCount -1, maxId 0) is invalid, (0, 0) is valid.
         return SetRowCount >= 0 && SetMaxRecordId >= 0;
      }
   }
}
