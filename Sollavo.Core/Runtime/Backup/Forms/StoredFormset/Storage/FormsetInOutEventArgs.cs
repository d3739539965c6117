/*
 * Event data that carries a formset's loaded data, two formset identifiers and whether the event
 * is an export or a description. The constructor sets all four values, and handlers can only read
 * them.
 */
using System;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Data;

namespace Sollavo.Runtime.Backup.Forms.StoredFormset.Storage
{
    public class FormsetInOutEventArgs : EventArgs
    {
        public FormsetInOutEventArgs(IFormsetData formsetData, FormsetId formsetId, FormsetId actualId, FormsetInOutType type)
        {
            FormsetData = formsetData;
            FormsetId = formsetId;
            ActualId = actualId;
            Type = type;
        }

        public IFormsetData FormsetData { get; private set; }

        public FormsetId FormsetId { get; private set; }

        public FormsetId ActualId { get; private set; }

        public FormsetInOutType Type { get; private set; }
    }
}
