/*
 * Builds a read-only Word results report at a given file path with the Open XML SDK. CreatePackage
 * first stores the report inputs on the instance, using "N/A" placeholder objects for a missing
 * service type, stock class, breed, company or representative. It then creates the package and has
 * CreateParts attach each part in a fixed order, with each part filled by its own generator
 * method. Once the parts exist, it overwrites the document security value in the extended
 * properties and appends an enforced read-only protection element to the document settings. The
 * extended properties written here are fixed values rather than figures counted from the report.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.ExtendedProperties;
using DocumentFormat.OpenXml.Packaging;
using NorvoVio.Models;

namespace NorvoVio.Reports
{
    internal partial class ResultsReportTemplate : FecpakG2DataSync.Helpers.PropertyChangedBase
    {
        /// <summary>
        /// Report inputs are set at the start of CreatePackage, before any part is created, and
        /// replaced on each call, so an instance holds the data of the last report it built.
        /// </summary>
        AnimalType AnimalType;
        ServiceType ServiceType;
        StockClass StockClass;
        Breed Breed;
        /// <summary>
        /// Fully qualified because DocumentFormat.OpenXml.ExtendedProperties, imported above, also
        /// defines a Company type.
        /// </summary>
        NorvoVio.Models.Company Company;
        Representative Representative;
        ClientResultsReportCollection ClientResultsReportData;
        TestSubmission TestSubmission;
        Client Client;


        // Creates a WordprocessingDocument.
        public void CreatePackage(string filePath,AnimalType animalType,ServiceType serviceType, StockClass stockClass, Breed breed, NorvoVio.Models.Company company, Representative representative, ClientResultsReportCollection clientResultsReportData,TestSubmission testSubmission, Client client)
        {
            // Animal type, results data, submission and client are stored as passed, with no
            // placeholder, so a null argument stays null on the instance.
            AnimalType = animalType;
            // Each optional input that is null is replaced by a new model object whose name is
            // "N/A"; for example, a null breed leaves Breed.BreedName equal to "N/A" rather than
            // leaving Breed null.
            if (serviceType != null)
                ServiceType = serviceType;
            else
                ServiceType = new ServiceType() { ServiceName = "N/A" };
            if (stockClass != null)
                StockClass = stockClass;
            else
                StockClass = new StockClass() { StockClassName = "N/A" };
            if (breed != null)
                Breed = breed;
            else
                Breed = new Breed() { BreedName = "N/A" };
            if (company != null)
                Company = company;
            else
                Company = new NorvoVio.Models.Company() { CompanyName = "N/A" };
            // Both the name and the email get "N/A" when no representative is given.
            if (representative != null)
                Representative = representative;
            else
                Representative = new Representative() { RepName = "N/A", RepEmail = "N/A" };
            ClientResultsReportData = clientResultsReportData;
            TestSubmission = testSubmission;
            Client = client;

            // Disposing the package at the end of this using block writes the parts to filePath
            // and closes the file, so the protection below has to be added inside the block.
            using (WordprocessingDocument package = WordprocessingDocument.Create(filePath, WordprocessingDocumentType.Document))
            {

                // CreateParts must run first: it adds the extended properties part and the
                // document settings part that the next lines reach through the package, and the
                // DocumentSecurity of "0" that it generates is replaced here by "8".
                CreateParts(package);
                package.ExtendedFilePropertiesPart.Properties.DocumentSecurity = new DocumentSecurity("8");

                // Sets the document to read-only with enforcement on; the hash, salt, algorithm
                // identifier and spin count of 100000 are fixed literals, so every generated
                // report carries the same protection values.
                DocumentFormat.OpenXml.Wordprocessing.DocumentProtection documentProtection1 = new DocumentFormat.OpenXml.Wordprocessing.DocumentProtection() { Edit = DocumentFormat.OpenXml.Wordprocessing.DocumentProtectionValues.ReadOnly, Enforcement = true, CryptographicProviderType = DocumentFormat.OpenXml.Wordprocessing.CryptProviderValues.RsaFull, CryptographicAlgorithmClass = DocumentFormat.OpenXml.Wordprocessing.CryptAlgorithmClassValues.Hash, CryptographicAlgorithmType = DocumentFormat.OpenXml.Wordprocessing.CryptAlgorithmValues.TypeAny, CryptographicAlgorithmSid = 4, CryptographicSpinCount = 100000U, Hash = "fIl8nM2lV6drJCh/LNT1n6H+aaM=", Salt = "1dP7gQ3k4vgxH2wVCUX+wQ==" };
                (package.MainDocumentPart.DocumentSettingsPart).RootElement.Append(new OpenXmlElement[] { documentProtection1 });
            }
        }

        // Adds child parts and generates content of the specified part.
        private void CreateParts(WordprocessingDocument document)
        {
            // Relationship IDs are scoped to the part that owns them. So "rId3" on the package
            // does not clash with "rId3" on the main document part, and the "rId1" images under
            // the header and numbering parts do not clash either.
            ExtendedFilePropertiesPart extendedFilePropertiesPart1 = document.AddNewPart<ExtendedFilePropertiesPart>("rId3");
            GenerateExtendedFilePropertiesPart1Content(extendedFilePropertiesPart1);

            // The main document part must exist before the parts below, which are all added as its
            // children or grandchildren.
            MainDocumentPart mainDocumentPart1 = document.AddMainDocumentPart();
            GenerateMainDocumentPart1Content(mainDocumentPart1);

            HeaderPart headerPart1 = mainDocumentPart1.AddNewPart<HeaderPart>("rId8");
            GenerateHeaderPart1Content(headerPart1);

            // Both JPEG images are owned by the header part, not the main document, so the header
            // part has to be created before them.
            ImagePart imagePart1 = headerPart1.AddNewPart<ImagePart>("image/jpeg", "rId2");
            GenerateImagePart1Content(imagePart1);

            ImagePart imagePart2 = headerPart1.AddNewPart<ImagePart>("image/jpeg", "rId1");
            GenerateImagePart2Content(imagePart2);

            StylesWithEffectsPart stylesWithEffectsPart1 = mainDocumentPart1.AddNewPart<StylesWithEffectsPart>("rId3");
            GenerateStylesWithEffectsPart1Content(stylesWithEffectsPart1);

            EndnotesPart endnotesPart1 = mainDocumentPart1.AddNewPart<EndnotesPart>("rId7");
            GenerateEndnotesPart1Content(endnotesPart1);

            StyleDefinitionsPart styleDefinitionsPart1 = mainDocumentPart1.AddNewPart<StyleDefinitionsPart>("rId2");
            GenerateStyleDefinitionsPart1Content(styleDefinitionsPart1);

            NumberingDefinitionsPart numberingDefinitionsPart1 = mainDocumentPart1.AddNewPart<NumberingDefinitionsPart>("rId1");
            GenerateNumberingDefinitionsPart1Content(numberingDefinitionsPart1);

            // This image is owned by the numbering definitions, so it is added through
            // numberingDefinitionsPart1 after that part exists.
            ImagePart imagePart3 = numberingDefinitionsPart1.AddNewPart<ImagePart>("image/jpeg", "rId1");
            GenerateImagePart3Content(imagePart3);

            FootnotesPart footnotesPart1 = mainDocumentPart1.AddNewPart<FootnotesPart>("rId6");
            GenerateFootnotesPart1Content(footnotesPart1);

            ThemePart themePart1 = mainDocumentPart1.AddNewPart<ThemePart>("rId11");
            GenerateThemePart1Content(themePart1);

            WebSettingsPart webSettingsPart1 = mainDocumentPart1.AddNewPart<WebSettingsPart>("rId5");
            GenerateWebSettingsPart1Content(webSettingsPart1);

            FontTablePart fontTablePart1 = mainDocumentPart1.AddNewPart<FontTablePart>("rId10");
            GenerateFontTablePart1Content(fontTablePart1);

            DocumentSettingsPart documentSettingsPart1 = mainDocumentPart1.AddNewPart<DocumentSettingsPart>("rId4");
            GenerateDocumentSettingsPart1Content(documentSettingsPart1);

            FooterPart footerPart1 = mainDocumentPart1.AddNewPart<FooterPart>("rId9");
            GenerateFooterPart1Content(footerPart1);


            // Runs after every part has been added to the package.
            SetPackageProperties(document);

        }

        // Generates content of extendedFilePropertiesPart1.
        private void GenerateExtendedFilePropertiesPart1Content(ExtendedFilePropertiesPart extendedFilePropertiesPart1)
        {
            // Each property is built as a standalone element, appended in one block below, and the
            // finished tree is assigned to the part at the end.
            Properties properties1 = new Properties();
            properties1.AddNamespaceDeclaration("vt", "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes");
            Template template1 = new Template();
            template1.Text = "Normal.dotm";
            // The time, page, word and character counts here, like the line count below, are fixed
            // literals and are not counted from the report content, so they don't change with the
            // data.
            TotalTime totalTime1 = new TotalTime();
            totalTime1.Text = "4";
            Pages pages1 = new Pages();
            pages1.Text = "1";
            Words words1 = new Words();
            words1.Text = "104";
            Characters characters1 = new Characters();
            characters1.Text = "683";
            Application application1 = new Application();
            application1.Text = "Microsoft Office Word";
            DocumentSecurity documentSecurity1 = new DocumentSecurity();
            // Written as "0" here and replaced with "8" in CreatePackage once all parts exist.
            documentSecurity1.Text = "0";
            Lines lines1 = new Lines();
            lines1.Text = "5";
            Paragraphs paragraphs1 = new Paragraphs();
            paragraphs1.Text = "1";
            ScaleCrop scaleCrop1 = new ScaleCrop();
            scaleCrop1.Text = "false";

            HeadingPairs headingPairs1 = new HeadingPairs();

            // HeadingPairs pairs a heading name with a count. Size 2 matches the two variants
            // appended below, the string "Title" and the integer 1, and that 1 means one entry of
            // TitlesOfParts falls under Title.
            DocumentFormat.OpenXml.VariantTypes.VTVector vTVector1 = new DocumentFormat.OpenXml.VariantTypes.VTVector() { BaseType = DocumentFormat.OpenXml.VariantTypes.VectorBaseValues.Variant, Size = (UInt32Value)2U };

            DocumentFormat.OpenXml.VariantTypes.Variant variant1 = new DocumentFormat.OpenXml.VariantTypes.Variant();
            DocumentFormat.OpenXml.VariantTypes.VTLPSTR vTLPSTR1 = new DocumentFormat.OpenXml.VariantTypes.VTLPSTR();
            vTLPSTR1.Text = "Title";

            variant1.Append(vTLPSTR1);

            DocumentFormat.OpenXml.VariantTypes.Variant variant2 = new DocumentFormat.OpenXml.VariantTypes.Variant();
            DocumentFormat.OpenXml.VariantTypes.VTInt32 vTInt321 = new DocumentFormat.OpenXml.VariantTypes.VTInt32();
            vTInt321.Text = "1";

            variant2.Append(vTInt321);

            vTVector1.Append(variant1);
            vTVector1.Append(variant2);

            headingPairs1.Append(vTVector1);

            TitlesOfParts titlesOfParts1 = new TitlesOfParts();

            // Size 1 matches the single string appended to this vector, which is the one title
            // counted by the heading pair above.
            DocumentFormat.OpenXml.VariantTypes.VTVector vTVector2 = new DocumentFormat.OpenXml.VariantTypes.VTVector() { BaseType = DocumentFormat.OpenXml.VariantTypes.VectorBaseValues.Lpstr, Size = (UInt32Value)1U };
            DocumentFormat.OpenXml.VariantTypes.VTLPSTR vTLPSTR2 = new DocumentFormat.OpenXml.VariantTypes.VTLPSTR();
            vTLPSTR2.Text = "";

            vTVector2.Append(vTLPSTR2);

            titlesOfParts1.Append(vTVector2);
            DocumentFormat.OpenXml.ExtendedProperties.Company company1 = new DocumentFormat.OpenXml.ExtendedProperties.Company();
            company1.Text = "";
            LinksUpToDate linksUpToDate1 = new LinksUpToDate();
            linksUpToDate1.Text = "false";
            CharactersWithSpaces charactersWithSpaces1 = new CharactersWithSpaces();
            charactersWithSpaces1.Text = "786";
            SharedDocument sharedDocument1 = new SharedDocument();
            sharedDocument1.Text = "false";
            HyperlinksChanged hyperlinksChanged1 = new HyperlinksChanged();
            hyperlinksChanged1.Text = "false";
            ApplicationVersion applicationVersion1 = new ApplicationVersion();
            applicationVersion1.Text = "14.0000";

            properties1.Append(template1);
            properties1.Append(totalTime1);
            properties1.Append(pages1);
            properties1.Append(words1);
            properties1.Append(characters1);
            properties1.Append(application1);
            properties1.Append(documentSecurity1);
            properties1.Append(lines1);
            properties1.Append(paragraphs1);
            properties1.Append(scaleCrop1);
            properties1.Append(headingPairs1);
            properties1.Append(titlesOfParts1);
            properties1.Append(company1);
            properties1.Append(linksUpToDate1);
            properties1.Append(charactersWithSpaces1);
            properties1.Append(sharedDocument1);
            properties1.Append(hyperlinksChanged1);
            properties1.Append(applicationVersion1);

            // Assigning the root element here is what gives extendedFilePropertiesPart1.Properties
            // a value, which CreatePackage relies on when it sets DocumentSecurity after
            // CreateParts returns.
            extendedFilePropertiesPart1.Properties = properties1;
        }
    }
}
