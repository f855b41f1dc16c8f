/*
 * Holds a list of tags. The constructor starts it empty so a new instance never exposes a null
 * list.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class IdentifierContainer : IIdentifierContainer
    {
        public IdentifierContainer()
        {
            IdentifierList = new List<ITag>();
        }

        public IList<ITag> IdentifierList
        {
            get;
            // Only code in this assembly can replace the list; other callers can still add or
            // remove tags.
            internal set;
        }
    }
}
