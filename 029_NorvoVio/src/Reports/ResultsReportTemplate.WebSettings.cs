/*
 * Builds the web-settings part of a WordprocessingML document and attaches it to the part passed
 * in. The tree has a WebSettings root with markup-compatibility and namespace declarations. Under
 * it sit a Divs collection holding three body divs that differ only in their Id, each with zero
 * margins and an explicit no-border box. The root also carries a browser-optimization flag and an
 * 800x600 target screen size. All elements are created locally and linked bottom-up, and the
 * finished root replaces whatever root the part held.
 */
using DocumentFormat.OpenXml.Packaging;

namespace NorvoVio.Reports
{
    internal partial class ResultsReportTemplate : FecpakG2DataSync.Helpers.PropertyChangedBase
    {
        // Methods

        #region "WebSettingsPart1"
        private void GenerateWebSettingsPart1Content(WebSettingsPart webSettingsPart1)
        {
            // Marking w14 as Ignorable lets a consumer that does not understand that namespace
            // skip its content instead of rejecting the part. The w14 prefix must also be declared
            // on this root, which is done below.
            global::DocumentFormat.OpenXml.Wordprocessing.WebSettings webSettings1 = new global::DocumentFormat.OpenXml.Wordprocessing.WebSettings() { MCAttributes = new global::DocumentFormat.OpenXml.MarkupCompatibilityAttributes() { Ignorable = "w14" } };
            // These calls emit xmlns attributes on the root so that serialized XML uses these
            // prefixes. The mc prefix is needed for the Ignorable attribute, and w14 must resolve
            // because Ignorable names it.
            webSettings1.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            webSettings1.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            webSettings1.AddNamespaceDeclaration("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            webSettings1.AddNamespaceDeclaration("w14", "http://schemas.microsoft.com/office/word/2010/wordml");
            // This collection stays empty until all three divs are fully built, and they are
            // appended at the end in the order div1, div2, div3.
            global::DocumentFormat.OpenXml.Wordprocessing.Divs divs1 = new global::DocumentFormat.OpenXml.Wordprocessing.Divs();

            // Each div has its own Id string, which is the only thing that differs between the
            // three divs. Append keeps insertion order, so the children below serialize as body
            // flag, left, right, top and bottom margins, then border. That matches the sequence
            // the schema defines for a div element.
            global::DocumentFormat.OpenXml.Wordprocessing.Div div1 = new global::DocumentFormat.OpenXml.Wordprocessing.Div() { Id = "330332290" };
            // A true value flags this div as a body-level div rather than leaving the flag absent.
            global::DocumentFormat.OpenXml.Wordprocessing.BodyDiv bodyDiv1 = new global::DocumentFormat.OpenXml.Wordprocessing.BodyDiv() { Val = true };
            // Margin values are strings, and every side of every div is "0", so no offset is
            // applied anywhere.
            global::DocumentFormat.OpenXml.Wordprocessing.LeftMarginDiv leftMarginDiv1 = new global::DocumentFormat.OpenXml.Wordprocessing.LeftMarginDiv() { Val = "0" };
            global::DocumentFormat.OpenXml.Wordprocessing.RightMarginDiv rightMarginDiv1 = new global::DocumentFormat.OpenXml.Wordprocessing.RightMarginDiv() { Val = "0" };
            global::DocumentFormat.OpenXml.Wordprocessing.TopMarginDiv topMarginDiv1 = new global::DocumentFormat.OpenXml.Wordprocessing.TopMarginDiv() { Val = "0" };
            global::DocumentFormat.OpenXml.Wordprocessing.BottomMarginDiv bottomMarginDiv1 = new global::DocumentFormat.OpenXml.Wordprocessing.BottomMarginDiv() { Val = "0" };

            // The border box lists all four sides explicitly instead of omitting them. Every side
            // is set to None with automatic colour, zero size and zero spacing.
            global::DocumentFormat.OpenXml.Wordprocessing.DivBorder divBorder1 = new global::DocumentFormat.OpenXml.Wordprocessing.DivBorder();
            global::DocumentFormat.OpenXml.Wordprocessing.TopBorder topBorder1 = new global::DocumentFormat.OpenXml.Wordprocessing.TopBorder() { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.None, Color = "auto", Size = 0U, Space = 0U };
            global::DocumentFormat.OpenXml.Wordprocessing.LeftBorder leftBorder1 = new global::DocumentFormat.OpenXml.Wordprocessing.LeftBorder() { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.None, Color = "auto", Size = 0U, Space = 0U };
            global::DocumentFormat.OpenXml.Wordprocessing.BottomBorder bottomBorder1 = new global::DocumentFormat.OpenXml.Wordprocessing.BottomBorder() { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.None, Color = "auto", Size = 0U, Space = 0U };
            global::DocumentFormat.OpenXml.Wordprocessing.RightBorder rightBorder1 = new global::DocumentFormat.OpenXml.Wordprocessing.RightBorder() { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.None, Color = "auto", Size = 0U, Space = 0U };

            // The sides are appended as top, left, bottom, right, which is the sequence the schema
            // expects inside a div border. Reordering them would produce a part that does not
            // match the schema.
            divBorder1.Append(topBorder1);
            divBorder1.Append(leftBorder1);
            divBorder1.Append(bottomBorder1);
            divBorder1.Append(rightBorder1);

            // The border goes in last, after the four margins, which keeps the schema's child
            // order for a div.
            div1.Append(bodyDiv1);
            div1.Append(leftMarginDiv1);
            div1.Append(rightMarginDiv1);
            div1.Append(topMarginDiv1);
            div1.Append(bottomMarginDiv1);
            div1.Append(divBorder1);

            // The second div repeats the first with fresh element instances. An Open XML element
            // can have only one parent, so reusing div1's children here would make Append throw.
            global::DocumentFormat.OpenXml.Wordprocessing.Div div2 = new global::DocumentFormat.OpenXml.Wordprocessing.Div() { Id = "563878290" };
            global::DocumentFormat.OpenXml.Wordprocessing.BodyDiv bodyDiv2 = new global::DocumentFormat.OpenXml.Wordprocessing.BodyDiv() { Val = true };
            global::DocumentFormat.OpenXml.Wordprocessing.LeftMarginDiv leftMarginDiv2 = new global::DocumentFormat.OpenXml.Wordprocessing.LeftMarginDiv() { Val = "0" };
            global::DocumentFormat.OpenXml.Wordprocessing.RightMarginDiv rightMarginDiv2 = new global::DocumentFormat.OpenXml.Wordprocessing.RightMarginDiv() { Val = "0" };
            global::DocumentFormat.OpenXml.Wordprocessing.TopMarginDiv topMarginDiv2 = new global::DocumentFormat.OpenXml.Wordprocessing.TopMarginDiv() { Val = "0" };
            global::DocumentFormat.OpenXml.Wordprocessing.BottomMarginDiv bottomMarginDiv2 = new global::DocumentFormat.OpenXml.Wordprocessing.BottomMarginDiv() { Val = "0" };

            global::DocumentFormat.OpenXml.Wordprocessing.DivBorder divBorder2 = new global::DocumentFormat.OpenXml.Wordprocessing.DivBorder();
            global::DocumentFormat.OpenXml.Wordprocessing.TopBorder topBorder2 = new global::DocumentFormat.OpenXml.Wordprocessing.TopBorder() { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.None, Color = "auto", Size = 0U, Space = 0U };
            global::DocumentFormat.OpenXml.Wordprocessing.LeftBorder leftBorder2 = new global::DocumentFormat.OpenXml.Wordprocessing.LeftBorder() { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.None, Color = "auto", Size = 0U, Space = 0U };
            global::DocumentFormat.OpenXml.Wordprocessing.BottomBorder bottomBorder2 = new global::DocumentFormat.OpenXml.Wordprocessing.BottomBorder() { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.None, Color = "auto", Size = 0U, Space = 0U };
            global::DocumentFormat.OpenXml.Wordprocessing.RightBorder rightBorder2 = new global::DocumentFormat.OpenXml.Wordprocessing.RightBorder() { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.None, Color = "auto", Size = 0U, Space = 0U };

            // The same top, left, bottom, right order is kept here as in the first div.
            divBorder2.Append(topBorder2);
            divBorder2.Append(leftBorder2);
            divBorder2.Append(bottomBorder2);
            divBorder2.Append(rightBorder2);

            div2.Append(bodyDiv2);
            div2.Append(leftMarginDiv2);
            div2.Append(rightMarginDiv2);
            div2.Append(topMarginDiv2);
            div2.Append(bottomMarginDiv2);
            div2.Append(divBorder2);

            // The third div is another independent copy with new instances and its own Id.
            global::DocumentFormat.OpenXml.Wordprocessing.Div div3 = new global::DocumentFormat.OpenXml.Wordprocessing.Div() { Id = "1960405330" };
            global::DocumentFormat.OpenXml.Wordprocessing.BodyDiv bodyDiv3 = new global::DocumentFormat.OpenXml.Wordprocessing.BodyDiv() { Val = true };
            global::DocumentFormat.OpenXml.Wordprocessing.LeftMarginDiv leftMarginDiv3 = new global::DocumentFormat.OpenXml.Wordprocessing.LeftMarginDiv() { Val = "0" };
            global::DocumentFormat.OpenXml.Wordprocessing.RightMarginDiv rightMarginDiv3 = new global::DocumentFormat.OpenXml.Wordprocessing.RightMarginDiv() { Val = "0" };
            global::DocumentFormat.OpenXml.Wordprocessing.TopMarginDiv topMarginDiv3 = new global::DocumentFormat.OpenXml.Wordprocessing.TopMarginDiv() { Val = "0" };
            global::DocumentFormat.OpenXml.Wordprocessing.BottomMarginDiv bottomMarginDiv3 = new global::DocumentFormat.OpenXml.Wordprocessing.BottomMarginDiv() { Val = "0" };

            global::DocumentFormat.OpenXml.Wordprocessing.DivBorder divBorder3 = new global::DocumentFormat.OpenXml.Wordprocessing.DivBorder();
            global::DocumentFormat.OpenXml.Wordprocessing.TopBorder topBorder3 = new global::DocumentFormat.OpenXml.Wordprocessing.TopBorder() { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.None, Color = "auto", Size = 0U, Space = 0U };
            global::DocumentFormat.OpenXml.Wordprocessing.LeftBorder leftBorder3 = new global::DocumentFormat.OpenXml.Wordprocessing.LeftBorder() { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.None, Color = "auto", Size = 0U, Space = 0U };
            global::DocumentFormat.OpenXml.Wordprocessing.BottomBorder bottomBorder3 = new global::DocumentFormat.OpenXml.Wordprocessing.BottomBorder() { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.None, Color = "auto", Size = 0U, Space = 0U };
            global::DocumentFormat.OpenXml.Wordprocessing.RightBorder rightBorder3 = new global::DocumentFormat.OpenXml.Wordprocessing.RightBorder() { Val = global::DocumentFormat.OpenXml.Wordprocessing.BorderValues.None, Color = "auto", Size = 0U, Space = 0U };

            // The side order matches the other two divs so that all three serialize identically
            // apart from their Ids.
            divBorder3.Append(topBorder3);
            divBorder3.Append(leftBorder3);
            divBorder3.Append(bottomBorder3);
            divBorder3.Append(rightBorder3);

            div3.Append(bodyDiv3);
            div3.Append(leftMarginDiv3);
            div3.Append(rightMarginDiv3);
            div3.Append(topMarginDiv3);
            div3.Append(bottomMarginDiv3);
            div3.Append(divBorder3);

            // Divs are appended in creation order, so the Ids appear in the output in the same
            // sequence they are declared above.
            divs1.Append(div1);
            divs1.Append(div2);
            divs1.Append(div3);
            // This element carries no value, so its presence alone switches the setting on.
            global::DocumentFormat.OpenXml.Wordprocessing.OptimizeForBrowser optimizeForBrowser1 = new global::DocumentFormat.OpenXml.Wordprocessing.OptimizeForBrowser();
            // The target screen size is the fixed enumeration value for 800x600 rather than a
            // computed size.
            global::DocumentFormat.OpenXml.Wordprocessing.TargetScreenSize targetScreenSize1 = new global::DocumentFormat.OpenXml.Wordprocessing.TargetScreenSize() { Val = global::DocumentFormat.OpenXml.Wordprocessing.TargetScreenSizeValues.Sz800x600 };
            // The root children go in as divs, then browser optimization, then screen size. That
            // follows the order the web-settings schema sequence requires, so the order must be
            // kept.
            webSettings1.Append(divs1);
            webSettings1.Append(optimizeForBrowser1);
            webSettings1.Append(targetScreenSize1);
            // Assigning the root links the whole tree to the part and replaces any root the part
            // already had. The XML is written out when the owning package is saved.
            webSettingsPart1.WebSettings = webSettings1;
        }
        #endregion
    }
}
