/*
 * Holds an export's brand, tax year, names, id and errors, and decides whether the export is
 * acceptable. The full constructor sets every value. The other constructors build a header that
 * holds only errors or only an id, with every other string empty.
 */
using System;
using Sollavo.Core.Values;
using Sollavo.Runtime.Export;
using Sollavo.Taxes.Structure.Forms.Returns;

namespace Sollavo.StorageServices.Export
{
    public class ExportHeader : IExportHeader
    {
        /// <summary>
        /// Name is stored through a ReturnName instance, so its getter and setter pass through that
        /// object.
        /// </summary>
        private readonly ReturnName _name = new ReturnName();
        public ExportHeader(string configuration, string brand, string fullName, string name, string taxYear, Variant id,  string errors = "")
        {
            Configuration = configuration;
            Brand = brand;
            Name = name;
            FullName = fullName;
            TaxYear = taxYear;
            Id = id;
            Errors = errors;
        }

        /// <summary>
        /// Gives an error-only header: all strings are empty and Id is Variant.Empty.
        /// </summary>
        public ExportHeader(string errors)
            : this(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, Variant.Empty, errors)
        {
        }

        /// <summary>
        /// Errors is empty here, so HasErrors is false.
        /// </summary>
        public ExportHeader(Sollavo.Runtime.Structure.Forms.Client.FormsetId id)
            : this(string.Empty)
        {
            Id = (Variant)id.Id;
        }

        public ExportHeader(Variant id)
            : this(string.Empty)
        {
            Id = id;
        }

        public string Name
        {
            get { return _name.Name; }
            set { _name.Name = value; }
        }

        public Variant Id { get; set; }

        public string Brand { get; private set; }

        public string TaxYear { get; private set; }

        public string FullName { get; private set; }

        public string Errors { get; private set; }

        public bool HasErrors
        {
            get { return !string.IsNullOrEmpty(Errors); }
        }

        public bool IsInvalidExport
        {
            get
            {
                // Invalid only when brand and tax year are both empty and the id is empty or
                // Guid.Empty; an id-only header with a non-empty Guid is not invalid.
                return string.IsNullOrEmpty(Brand) && string.IsNullOrEmpty(TaxYear) && (Id.IsEmpty || Id.AsGuid == Guid.Empty);
            }
        }

        public bool IsAcceptable
        {
            get { return ValidBrand && ValidTaxYear; }
        }

        public bool ValidBrand
        {
            // An exact, case-sensitive comparison, so "atx" fails.
            get { return Brand == "ATX"; }
        }

        public bool ValidTaxYear
        {
            get
            {
                var taxYear = 0;
                // A failed parse leaves 0, so null, empty or non-numeric text fails; "2016" passes
                // and "2016.0" does not.
                int.TryParse(TaxYear, out taxYear);
                return taxYear == 2016;
            }
        }

        public string Configuration { get; private set; }
    }
}
