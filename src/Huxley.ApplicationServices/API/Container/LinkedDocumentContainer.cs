/*
 * Serializable, settable implementation of ILinkedDocumentContainer. Setting Unlinking to true
 * asks for the link to be removed instead of made.
 */
using System;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    [Serializable]
    public class LinkedDocumentContainer : ILinkedDocumentContainer
    {
        public ILinkedDocument LinkedDocument { get; set; }
        public bool Unlinking { get; set; }
    }
}
