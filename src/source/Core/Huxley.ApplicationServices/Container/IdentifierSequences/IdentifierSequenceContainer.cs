using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container.IdentifierSequences
{
    /// <summary>
    /// This class contains an instance of IdentifierSequences as defined by the IIdentifierSequenceContainer. It is
    /// used when passing object instances using WCF for the IdentifierSequenceContainerService
    /// </summary>
    public class IdentifierSequenceContainer : IIdentifierSequenceContainer
    {
        /// <summary>
        /// List of identifier sequences
        /// </summary>
        public IEnumerable<IIdentifierSequence> IdentifierSequences { get; set; }
    }
}
