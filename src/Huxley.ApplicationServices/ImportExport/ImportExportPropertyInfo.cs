namespace VALNEVIK.Huxley.ApplicationServices.ImportExport
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Linq;

    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;

    /// <summary>
    /// Only members marked DataMember take part in data-contract serialization, so any new property
    /// needs the attribute to survive a round trip.
    /// </summary>
    [DataContract]
    internal class ImportExportPropertyInfo : IImportExportPropertyInfo
    {
        #region Properties

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        [DataMember]
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this entry is mandatory.
        /// </summary>
        /// <value><c>true</c> if mandatory; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool IsMandatory { get; set; }

        /// <summary>
        /// Gets or sets the key group.
        /// </summary>
        /// <value>The key group.</value>
        [DataMember]
        public int KeyGroup { get; set; }

        /// <summary>
        /// Gets or sets the internal attribute name.
        /// </summary>
        /// <value>The attribute.</value>
        [DataMember]
        public ImportExportAttributeName Attribute { get; set; }

        /// <summary>
        /// Gets or sets the region code.
        /// </summary>
        /// <value>The region.</value>
        [DataMember]
        public ComplianceRegion Region { get; set; }

        /// <summary>
        /// Gets or sets the product code.
        /// </summary>
        /// <value>The product.</value>
        [DataMember]
        public ProductCode Product { get; set; }

        /// <summary>
        /// Gets or sets the premier label versus the normal label which is the accounting version.
        /// </summary>
        /// <value>The premier label.</value>
        [DataMember]
        public string PremierLabel { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates which file format versions that this property is restricted to.
        /// </summary>
        /// <value>The restrict to file versions.</value>
        [DataMember]
        public IEnumerable<ImportFileVersion> RestrictToFileVersions { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportExportPropertyInfo" /> class.
        /// </summary>
        public ImportExportPropertyInfo()
        {
            // Starts with an empty sequence rather than null, so callers can enumerate
            // RestrictToFileVersions without a null check.
            RestrictToFileVersions = Enumerable.Empty<ImportFileVersion>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportExportPropertyInfo" /> class.
        /// </summary>
        /// <param name="copy">The copy.</param>
        public ImportExportPropertyInfo(IImportExportPropertyInfo copy)
        {
            // Copies every member of the source, including PremierLabel and
            // RestrictToFileVersions.
            Label = copy.Label;
            IsMandatory = copy.IsMandatory;
            KeyGroup = copy.KeyGroup;
            Attribute = copy.Attribute;
            Region = copy.Region;
            Product = copy.Product;
            PremierLabel = copy.PremierLabel;
            // Takes the source's sequence reference as is: both instances share it, and a null
            // there stays null here, unlike the attribute constructor.
            RestrictToFileVersions = copy.RestrictToFileVersions;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportExportPropertyInfo" /> class.
        /// </summary>
        /// <param name="att">The att.</param>
        /// <param name="restrictToFileVersions">The restrict to file versions.</param>
        public ImportExportPropertyInfo(ImportExportAttribute att, IEnumerable<ImportFileVersion> restrictToFileVersions = null)
        {
            // Label, flags, key group, region, product and premier label all come from the
            // attribute. The file-version restriction is not taken from it and is passed in
            // separately.
            Label = att.Label;
            IsMandatory = att.IsMandatory;
            KeyGroup = att.KeyGroup;
            Attribute = att.Attribute;
            Region = att.Region;
            Product = att.Product;
            PremierLabel = att.PremierLabel;
            // A null argument becomes an empty sequence, so this constructor never leaves the
            // property null.
            RestrictToFileVersions = restrictToFileVersions ?? Enumerable.Empty<ImportFileVersion>();
        }

        #region ToString
        
        /// <summary>
        /// Used by the debugger
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For debugger display only. PremierLabel and RestrictToFileVersions are not included.
            return string.Format("{0}, {1}, {2}, {3}, {4}, {5}", Label, Attribute, IsMandatory, KeyGroup, Region, Product);
        }
        #endregion 
    }
}
