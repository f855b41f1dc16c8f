/*
 * Serializable container that pairs a sequence of custom list values with a sequence of custom
 * lists; both stay null until something assigns them.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Services.DataTransfer;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class CustomListsValueContainer : ICustomListsValueContainer
    {
        public IEnumerable<ICustomListValue> CustomListValue { get; set; }
        public IEnumerable<ICustomList> CustomList { get; set; }
    }
}
