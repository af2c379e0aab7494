#pragma warning disable 1591

namespace NorvoVio.Reports {    
    using System;
    using System.Linq;
    using System.Xml.XPath;
    using System.Windows.Shapes;
    using System.Windows.Controls;
    using System.IO;
    using System.IO.Packaging;
    using System.Windows;
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Drawing;
    using A = DocumentFormat.OpenXml.Drawing;
    
    // <summary>
    /// Created by Microsoft Open XML SDK Productivity Tool v2.5.21530.0704. Copy and paste the following code into your project to begin using the code you generated from the tool.<br />
    /// Learn more about Open XML SDK here: <a rel="nofollow" target="_blank" href="http://msdn.microsoft.com/en-us/library/office/cc861607.aspx">Open XML SDK Developer Center on MSDN</a>.
    /// </summary>
    internal partial class ServiceTypeInvoiceTemplate {
        
        // Generates content of themePart1.
        /// <summary>
        /// Generate Content of ThemePart1
        /// </summary>
        private void GenerateThemePart1Content(ThemePart themePart1) {
            // Root element of the part. The Name attribute is only a label stored in the XML and
            // is what the theme is listed as.
            DocumentFormat.OpenXml.Drawing.Theme theme2 = new DocumentFormat.OpenXml.Drawing.Theme(){ Name = "Office Theme" };
            // Binds the DrawingML main namespace to the prefix "a", so the saved XML uses
            // a:-prefixed element names rather than a default or generated prefix.
            theme2.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");

            // Container for the three schemes. They are appended to it in color, font, format
            // order near the end of the method, which is the sequence the schema requires.
            ThemeElements themeElements2 = new ThemeElements();

            // Twelve color slots follow, each a wrapper element holding one color child. Appending
            // a slot to its wrapper only links the two; nothing is written to the part until the
            // final assignment.
            ColorScheme colorScheme2 = new ColorScheme(){ Name = "Office" };

            Dark1Color dark1Color2 = new Dark1Color();
            // Dark 1 is tied to a system color, so a renderer takes it from the viewer's
            // window-text setting. LastColor records 000000 as the value last computed, for
            // readers that cannot resolve system colors.
            SystemColor systemColor2 = new SystemColor(){ Val = SystemColorValues.WindowText, LastColor = "000000" };

            dark1Color2.Append(systemColor2);

            Light1Color light1Color2 = new Light1Color();
            // Light 1 works the same way as Dark 1, bound to the system window color with FFFFFF
            // recorded as its last computed value.
            SystemColor systemColor3 = new SystemColor(){ Val = SystemColorValues.Window, LastColor = "FFFFFF" };

            light1Color2.Append(systemColor3);

            Dark2Color dark2Color2 = new Dark2Color();
            // From Dark 2 onward the slots hold fixed six-digit RRGGBB hex values, so they do not
            // depend on system settings.
            RgbColorModelHex rgbColorModelHex61 = new RgbColorModelHex(){ Val = "1F497D" };

            dark2Color2.Append(rgbColorModelHex61);

            Light2Color light2Color2 = new Light2Color();
            RgbColorModelHex rgbColorModelHex62 = new RgbColorModelHex(){ Val = "EEECE1" };

            light2Color2.Append(rgbColorModelHex62);

            Accent1Color accent1Color2 = new Accent1Color();
            // Accents 1 to 6 are the colors that shapes, charts and style references pick by slot.
            // Changing a hex value here recolors everything that uses that slot.
            RgbColorModelHex rgbColorModelHex63 = new RgbColorModelHex(){ Val = "4F81BD" };

            accent1Color2.Append(rgbColorModelHex63);

            Accent2Color accent2Color2 = new Accent2Color();
            RgbColorModelHex rgbColorModelHex64 = new RgbColorModelHex(){ Val = "C0504D" };

            accent2Color2.Append(rgbColorModelHex64);

            Accent3Color accent3Color2 = new Accent3Color();
            RgbColorModelHex rgbColorModelHex65 = new RgbColorModelHex(){ Val = "9BBB59" };

            accent3Color2.Append(rgbColorModelHex65);

            Accent4Color accent4Color2 = new Accent4Color();
            RgbColorModelHex rgbColorModelHex66 = new RgbColorModelHex(){ Val = "8064A2" };

            accent4Color2.Append(rgbColorModelHex66);

            Accent5Color accent5Color2 = new Accent5Color();
            RgbColorModelHex rgbColorModelHex67 = new RgbColorModelHex(){ Val = "4BACC6" };

            accent5Color2.Append(rgbColorModelHex67);

            Accent6Color accent6Color2 = new Accent6Color();
            RgbColorModelHex rgbColorModelHex68 = new RgbColorModelHex(){ Val = "F79646" };

            accent6Color2.Append(rgbColorModelHex68);

            Hyperlink hyperlink2 = new Hyperlink();
            // Hyperlink color for unvisited links. The next slot gives the color for followed
            // links.
            RgbColorModelHex rgbColorModelHex69 = new RgbColorModelHex(){ Val = "0000FF" };

            hyperlink2.Append(rgbColorModelHex69);

            FollowedHyperlinkColor followedHyperlinkColor2 = new FollowedHyperlinkColor();
            RgbColorModelHex rgbColorModelHex70 = new RgbColorModelHex(){ Val = "800080" };

            followedHyperlinkColor2.Append(rgbColorModelHex70);

            // The slot order is fixed by the schema: dark 1, light 1, dark 2, light 2, accents 1
            // to 6, hyperlink, followed hyperlink. Reordering these Append calls yields a scheme
            // that validating readers can reject.
            colorScheme2.Append(dark1Color2);
            colorScheme2.Append(light1Color2);
            colorScheme2.Append(dark2Color2);
            colorScheme2.Append(light2Color2);
            colorScheme2.Append(accent1Color2);
            colorScheme2.Append(accent2Color2);
            colorScheme2.Append(accent3Color2);
            colorScheme2.Append(accent4Color2);
            colorScheme2.Append(accent5Color2);
            colorScheme2.Append(accent6Color2);
            colorScheme2.Append(hyperlink2);
            colorScheme2.Append(followedHyperlinkColor2);

            // The major font is the heading face and the minor font is the body face. Each gets a
            // Latin, an East Asian and a complex-script entry, then one supplemental face per
            // script.
            FontScheme fontScheme2 = new FontScheme(){ Name = "Office" };

            MajorFont majorFont2 = new MajorFont();
            // The heading Latin face. Text that refers to the theme's major font resolves to this
            // typeface for Latin script.
            LatinFont latinFont2 = new LatinFont(){ Typeface = "Cambria" };
            EastAsianFont eastAsianFont2 = new EastAsianFont(){ Typeface = "" };
            ComplexScriptFont complexScriptFont2 = new ComplexScriptFont(){ Typeface = "" };
            // Script holds a four-letter script code and Typeface the face used for text in that
            // script. The typeface strings are copied into the XML unchanged.
            SupplementalFont supplementalFont1 = new SupplementalFont(){ Script = "Jpan", Typeface = "ＭＳ Ｐゴシック" };
            SupplementalFont supplementalFont2 = new SupplementalFont(){ Script = "Hang", Typeface = "맑은 고딕" };
            SupplementalFont supplementalFont3 = new SupplementalFont(){ Script = "Hans", Typeface = "宋体" };
            SupplementalFont supplementalFont4 = new SupplementalFont(){ Script = "Hant", Typeface = "新細明體" };
            SupplementalFont supplementalFont5 = new SupplementalFont(){ Script = "Arab", Typeface = "Times New Roman" };
            SupplementalFont supplementalFont6 = new SupplementalFont(){ Script = "Hebr", Typeface = "Times New Roman" };
            SupplementalFont supplementalFont7 = new SupplementalFont(){ Script = "Thai", Typeface = "Tahoma" };
            SupplementalFont supplementalFont8 = new SupplementalFont(){ Script = "Ethi", Typeface = "Nyala" };
            SupplementalFont supplementalFont9 = new SupplementalFont(){ Script = "Beng", Typeface = "Vrinda" };
            SupplementalFont supplementalFont10 = new SupplementalFont(){ Script = "Gujr", Typeface = "Shruti" };
            SupplementalFont supplementalFont11 = new SupplementalFont(){ Script = "Khmr", Typeface = "MoolBoran" };
            SupplementalFont supplementalFont12 = new SupplementalFont(){ Script = "Knda", Typeface = "Tunga" };
            SupplementalFont supplementalFont13 = new SupplementalFont(){ Script = "Guru", Typeface = "Raavi" };
            SupplementalFont supplementalFont14 = new SupplementalFont(){ Script = "Cans", Typeface = "Euphemia" };
            SupplementalFont supplementalFont15 = new SupplementalFont(){ Script = "Cher", Typeface = "Plantagenet Cherokee" };
            SupplementalFont supplementalFont16 = new SupplementalFont(){ Script = "Yiii", Typeface = "Microsoft Yi Baiti" };
            SupplementalFont supplementalFont17 = new SupplementalFont(){ Script = "Tibt", Typeface = "Microsoft Himalaya" };
            SupplementalFont supplementalFont18 = new SupplementalFont(){ Script = "Thaa", Typeface = "MV Boli" };
            SupplementalFont supplementalFont19 = new SupplementalFont(){ Script = "Deva", Typeface = "Mangal" };
            SupplementalFont supplementalFont20 = new SupplementalFont(){ Script = "Telu", Typeface = "Gautami" };
            SupplementalFont supplementalFont21 = new SupplementalFont(){ Script = "Taml", Typeface = "Latha" };
            SupplementalFont supplementalFont22 = new SupplementalFont(){ Script = "Syrc", Typeface = "Estrangelo Edessa" };
            SupplementalFont supplementalFont23 = new SupplementalFont(){ Script = "Orya", Typeface = "Kalinga" };
            SupplementalFont supplementalFont24 = new SupplementalFont(){ Script = "Mlym", Typeface = "Kartika" };
            SupplementalFont supplementalFont25 = new SupplementalFont(){ Script = "Laoo", Typeface = "DokChampa" };
            SupplementalFont supplementalFont26 = new SupplementalFont(){ Script = "Sinh", Typeface = "Iskoola Pota" };
            SupplementalFont supplementalFont27 = new SupplementalFont(){ Script = "Mong", Typeface = "Mongolian Baiti" };
            SupplementalFont supplementalFont28 = new SupplementalFont(){ Script = "Viet", Typeface = "Times New Roman" };
            SupplementalFont supplementalFont29 = new SupplementalFont(){ Script = "Uigh", Typeface = "Microsoft Uighur" };

            // Latin, East Asian and complex-script entries must come first, in that order, before
            // any supplemental font entries.
            majorFont2.Append(latinFont2);
            majorFont2.Append(eastAsianFont2);
            majorFont2.Append(complexScriptFont2);
            majorFont2.Append(supplementalFont1);
            majorFont2.Append(supplementalFont2);
            majorFont2.Append(supplementalFont3);
            majorFont2.Append(supplementalFont4);
            majorFont2.Append(supplementalFont5);
            majorFont2.Append(supplementalFont6);
            majorFont2.Append(supplementalFont7);
            majorFont2.Append(supplementalFont8);
            majorFont2.Append(supplementalFont9);
            majorFont2.Append(supplementalFont10);
            majorFont2.Append(supplementalFont11);
            majorFont2.Append(supplementalFont12);
            majorFont2.Append(supplementalFont13);
            majorFont2.Append(supplementalFont14);
            majorFont2.Append(supplementalFont15);
            majorFont2.Append(supplementalFont16);
            majorFont2.Append(supplementalFont17);
            majorFont2.Append(supplementalFont18);
            majorFont2.Append(supplementalFont19);
            majorFont2.Append(supplementalFont20);
            majorFont2.Append(supplementalFont21);
            majorFont2.Append(supplementalFont22);
            majorFont2.Append(supplementalFont23);
            majorFont2.Append(supplementalFont24);
            majorFont2.Append(supplementalFont25);
            majorFont2.Append(supplementalFont26);
            majorFont2.Append(supplementalFont27);
            majorFont2.Append(supplementalFont28);
            majorFont2.Append(supplementalFont29);

            // Body-text counterpart of the major font. It differs in the Latin face, in Arial for
            // the Arab, Hebr and Viet scripts where the major font uses Times New Roman, and in
            // the Khmr face.
            MinorFont minorFont2 = new MinorFont();
            LatinFont latinFont3 = new LatinFont(){ Typeface = "Calibri" };
            EastAsianFont eastAsianFont3 = new EastAsianFont(){ Typeface = "" };
            ComplexScriptFont complexScriptFont3 = new ComplexScriptFont(){ Typeface = "" };
            SupplementalFont supplementalFont30 = new SupplementalFont(){ Script = "Jpan", Typeface = "ＭＳ Ｐゴシック" };
            SupplementalFont supplementalFont31 = new SupplementalFont(){ Script = "Hang", Typeface = "맑은 고딕" };
            SupplementalFont supplementalFont32 = new SupplementalFont(){ Script = "Hans", Typeface = "宋体" };
            SupplementalFont supplementalFont33 = new SupplementalFont(){ Script = "Hant", Typeface = "新細明體" };
            SupplementalFont supplementalFont34 = new SupplementalFont(){ Script = "Arab", Typeface = "Arial" };
            SupplementalFont supplementalFont35 = new SupplementalFont(){ Script = "Hebr", Typeface = "Arial" };
            SupplementalFont supplementalFont36 = new SupplementalFont(){ Script = "Thai", Typeface = "Tahoma" };
            SupplementalFont supplementalFont37 = new SupplementalFont(){ Script = "Ethi", Typeface = "Nyala" };
            SupplementalFont supplementalFont38 = new SupplementalFont(){ Script = "Beng", Typeface = "Vrinda" };
            SupplementalFont supplementalFont39 = new SupplementalFont(){ Script = "Gujr", Typeface = "Shruti" };
            SupplementalFont supplementalFont40 = new SupplementalFont(){ Script = "Khmr", Typeface = "DaunPenh" };
            SupplementalFont supplementalFont41 = new SupplementalFont(){ Script = "Knda", Typeface = "Tunga" };
            SupplementalFont supplementalFont42 = new SupplementalFont(){ Script = "Guru", Typeface = "Raavi" };
            SupplementalFont supplementalFont43 = new SupplementalFont(){ Script = "Cans", Typeface = "Euphemia" };
            SupplementalFont supplementalFont44 = new SupplementalFont(){ Script = "Cher", Typeface = "Plantagenet Cherokee" };
            SupplementalFont supplementalFont45 = new SupplementalFont(){ Script = "Yiii", Typeface = "Microsoft Yi Baiti" };
            SupplementalFont supplementalFont46 = new SupplementalFont(){ Script = "Tibt", Typeface = "Microsoft Himalaya" };
            SupplementalFont supplementalFont47 = new SupplementalFont(){ Script = "Thaa", Typeface = "MV Boli" };
            SupplementalFont supplementalFont48 = new SupplementalFont(){ Script = "Deva", Typeface = "Mangal" };
            SupplementalFont supplementalFont49 = new SupplementalFont(){ Script = "Telu", Typeface = "Gautami" };
            SupplementalFont supplementalFont50 = new SupplementalFont(){ Script = "Taml", Typeface = "Latha" };
            SupplementalFont supplementalFont51 = new SupplementalFont(){ Script = "Syrc", Typeface = "Estrangelo Edessa" };
            SupplementalFont supplementalFont52 = new SupplementalFont(){ Script = "Orya", Typeface = "Kalinga" };
            SupplementalFont supplementalFont53 = new SupplementalFont(){ Script = "Mlym", Typeface = "Kartika" };
            SupplementalFont supplementalFont54 = new SupplementalFont(){ Script = "Laoo", Typeface = "DokChampa" };
            SupplementalFont supplementalFont55 = new SupplementalFont(){ Script = "Sinh", Typeface = "Iskoola Pota" };
            SupplementalFont supplementalFont56 = new SupplementalFont(){ Script = "Mong", Typeface = "Mongolian Baiti" };
            SupplementalFont supplementalFont57 = new SupplementalFont(){ Script = "Viet", Typeface = "Arial" };
            SupplementalFont supplementalFont58 = new SupplementalFont(){ Script = "Uigh", Typeface = "Microsoft Uighur" };

            // Appended in the same order as the major font: the three fixed script slots, then the
            // supplemental list.
            minorFont2.Append(latinFont3);
            minorFont2.Append(eastAsianFont3);
            minorFont2.Append(complexScriptFont3);
            minorFont2.Append(supplementalFont30);
            minorFont2.Append(supplementalFont31);
            minorFont2.Append(supplementalFont32);
            minorFont2.Append(supplementalFont33);
            minorFont2.Append(supplementalFont34);
            minorFont2.Append(supplementalFont35);
            minorFont2.Append(supplementalFont36);
            minorFont2.Append(supplementalFont37);
            minorFont2.Append(supplementalFont38);
            minorFont2.Append(supplementalFont39);
            minorFont2.Append(supplementalFont40);
            minorFont2.Append(supplementalFont41);
            minorFont2.Append(supplementalFont42);
            minorFont2.Append(supplementalFont43);
            minorFont2.Append(supplementalFont44);
            minorFont2.Append(supplementalFont45);
            minorFont2.Append(supplementalFont46);
            minorFont2.Append(supplementalFont47);
            minorFont2.Append(supplementalFont48);
            minorFont2.Append(supplementalFont49);
            minorFont2.Append(supplementalFont50);
            minorFont2.Append(supplementalFont51);
            minorFont2.Append(supplementalFont52);
            minorFont2.Append(supplementalFont53);
            minorFont2.Append(supplementalFont54);
            minorFont2.Append(supplementalFont55);
            minorFont2.Append(supplementalFont56);
            minorFont2.Append(supplementalFont57);
            minorFont2.Append(supplementalFont58);

            // Major before minor, as the font scheme's schema sequence requires.
            fontScheme2.Append(majorFont2);
            fontScheme2.Append(minorFont2);

            // The format scheme has four lists: fills, lines, effects and background fills. Shapes
            // select an entry by its 1-based index, so the position of each entry matters as much
            // as its content.
            FormatScheme formatScheme2 = new FormatScheme(){ Name = "Office" };

            // Three fill styles, index 1 to 3: a plain solid fill, then two gradients. The schema
            // expects at least three entries in this list.
            FillStyleList fillStyleList1 = new FillStyleList();

            SolidFill solidFill2 = new SolidFill();
            // PhColor is the placeholder color. It takes no fixed value and is replaced by the
            // color supplied by whatever style reference selects this fill, so one style serves
            // every accent.
            SchemeColor schemeColor2 = new SchemeColor(){ Val = SchemeColorValues.PhColor };

            solidFill2.Append(schemeColor2);

            // RotateWithShape set to true makes the gradient turn with the shape when the shape is
            // rotated.
            GradientFill gradientFill1 = new GradientFill(){ RotateWithShape = true };

            GradientStopList gradientStopList1 = new GradientStopList();

            // Stop positions are in thousandths of a percent along the gradient: 0, 35000 and
            // 100000 are the start, 35% and the end.
            GradientStop gradientStop1 = new GradientStop(){ Position = 0 };

            SchemeColor schemeColor3 = new SchemeColor(){ Val = SchemeColorValues.PhColor };
            // Tint 50000 keeps 50% of the placeholder color and lightens the rest toward white.
            // The saturation modulation of 300000 then multiplies saturation by 3, so the pale
            // stop still looks strongly colored.
            Tint tint5 = new Tint(){ Val = 50000 };
            SaturationModulation saturationModulation5 = new SaturationModulation(){ Val = 300000 };

            schemeColor3.Append(tint5);
            schemeColor3.Append(saturationModulation5);

            gradientStop1.Append(schemeColor3);

            // The middle stop is lighter still at a tint of 37%, with the same saturation boost.
            // The end stop at 15% tint is nearly white.
            GradientStop gradientStop2 = new GradientStop(){ Position = 35000 };

            SchemeColor schemeColor4 = new SchemeColor(){ Val = SchemeColorValues.PhColor };
            Tint tint6 = new Tint(){ Val = 37000 };
            SaturationModulation saturationModulation6 = new SaturationModulation(){ Val = 300000 };

            schemeColor4.Append(tint6);
            schemeColor4.Append(saturationModulation6);

            gradientStop2.Append(schemeColor4);

            GradientStop gradientStop3 = new GradientStop(){ Position = 100000 };

            SchemeColor schemeColor5 = new SchemeColor(){ Val = SchemeColorValues.PhColor };
            Tint tint7 = new Tint(){ Val = 15000 };
            SaturationModulation saturationModulation7 = new SaturationModulation(){ Val = 350000 };

            schemeColor5.Append(tint7);
            schemeColor5.Append(saturationModulation7);

            gradientStop3.Append(schemeColor5);

            gradientStopList1.Append(gradientStop1);
            gradientStopList1.Append(gradientStop2);
            gradientStopList1.Append(gradientStop3);
            // Angle is in 60000ths of a degree: 16200000 / 60000 = 270 degrees, so the gradient
            // runs from the bottom up. Stop 0 sits at the bottom edge. Scaled = true lets the
            // angle scale with the shape's proportions.
            LinearGradientFill linearGradientFill1 = new LinearGradientFill(){ Angle = 16200000, Scaled = true };

            gradientFill1.Append(gradientStopList1);
            gradientFill1.Append(linearGradientFill1);

            // The second gradient darkens rather than lightens. Shade values keep that percentage
            // of the color, with the rest moved toward black.
            GradientFill gradientFill2 = new GradientFill(){ RotateWithShape = true };

            GradientStopList gradientStopList2 = new GradientStopList();

            GradientStop gradientStop4 = new GradientStop(){ Position = 0 };

            SchemeColor schemeColor6 = new SchemeColor(){ Val = SchemeColorValues.PhColor };
            // Shade 51000 keeps 51% of the color, giving a dark start. It rises to 93% at the 80%
            // stop and 94% at the end, with saturation raised 1.3 to 1.35 times.
            Shade shade6 = new Shade(){ Val = 51000 };
            SaturationModulation saturationModulation8 = new SaturationModulation(){ Val = 130000 };

            schemeColor6.Append(shade6);
            schemeColor6.Append(saturationModulation8);

            gradientStop4.Append(schemeColor6);

            GradientStop gradientStop5 = new GradientStop(){ Position = 80000 };

            SchemeColor schemeColor7 = new SchemeColor(){ Val = SchemeColorValues.PhColor };
            Shade shade7 = new Shade(){ Val = 93000 };
            SaturationModulation saturationModulation9 = new SaturationModulation(){ Val = 130000 };

            schemeColor7.Append(shade7);
            schemeColor7.Append(saturationModulation9);

            gradientStop5.Append(schemeColor7);

            GradientStop gradientStop6 = new GradientStop(){ Position = 100000 };

            SchemeColor schemeColor8 = new SchemeColor(){ Val = SchemeColorValues.PhColor };
            Shade shade8 = new Shade(){ Val = 94000 };
            SaturationModulation saturationModulation10 = new SaturationModulation(){ Val = 135000 };

            schemeColor8.Append(shade8);
            schemeColor8.Append(saturationModulation10);

            gradientStop6.Append(schemeColor8);

            gradientStopList2.Append(gradientStop4);
            gradientStopList2.Append(gradientStop5);
            gradientStopList2.Append(gradientStop6);
            // Same 270-degree direction as the first gradient but unscaled, so the angle stays
            // fixed regardless of the shape's width-to-height ratio.
            LinearGradientFill linearGradientFill2 = new LinearGradientFill(){ Angle = 16200000, Scaled = false };

            gradientFill2.Append(gradientStopList2);
            gradientFill2.Append(linearGradientFill2);

            // Solid, light gradient, dark gradient, in that order. This order is what index 1, 2
            // and 3 resolve to.
            fillStyleList1.Append(solidFill2);
            fillStyleList1.Append(gradientFill1);
            fillStyleList1.Append(gradientFill2);

            // Three outline styles that differ mainly in width and are picked by index like the
            // fills.
            LineStyleList lineStyleList1 = new LineStyleList();

            // Width is in EMUs at 12700 per point: 9525 / 12700 = 0.75 pt. Flat caps, a single
            // line and center alignment put the stroke half inside and half outside the shape's
            // edge.
            Outline outline1 = new Outline(){ Width = 9525, CapType = LineCapValues.Flat, CompoundLineType = CompoundLineValues.Single, Alignment = PenAlignmentValues.Center };

            SolidFill solidFill3 = new SolidFill();

            SchemeColor schemeColor9 = new SchemeColor(){ Val = SchemeColorValues.PhColor };
            // The thinnest line uses the placeholder color darkened to 95% with saturation raised
            // 1.05 times. The two thicker lines use the placeholder color unmodified.
            Shade shade1 = new Shade(){ Val = 95000 };
            SaturationModulation saturationModulation11 = new SaturationModulation(){ Val = 105000 };

            schemeColor9.Append(shade1);
            schemeColor9.Append(saturationModulation11);

            solidFill3.Append(schemeColor9);
            PresetDash presetDash1 = new PresetDash(){ Val = PresetLineDashValues.Solid };

            outline1.Append(solidFill3);
            outline1.Append(presetDash1);

            // 25400 EMU / 12700 = 2 pt.
            Outline outline2 = new Outline(){ Width = 25400, CapType = LineCapValues.Flat, CompoundLineType = CompoundLineValues.Single, Alignment = PenAlignmentValues.Center };

            SolidFill solidFill4 = new SolidFill();
            SchemeColor schemeColor10 = new SchemeColor(){ Val = SchemeColorValues.PhColor };

            solidFill4.Append(schemeColor10);
            PresetDash presetDash2 = new PresetDash(){ Val = PresetLineDashValues.Solid };

            outline2.Append(solidFill4);
            outline2.Append(presetDash2);

            // 38100 EMU / 12700 = 3 pt, the heaviest of the three line styles.
            Outline outline3 = new Outline(){ Width = 38100, CapType = LineCapValues.Flat, CompoundLineType = CompoundLineValues.Single, Alignment = PenAlignmentValues.Center };

            SolidFill solidFill5 = new SolidFill();
            SchemeColor schemeColor11 = new SchemeColor(){ Val = SchemeColorValues.PhColor };

            solidFill5.Append(schemeColor11);
            PresetDash presetDash3 = new PresetDash(){ Val = PresetLineDashValues.Solid };

            outline3.Append(solidFill5);
            outline3.Append(presetDash3);

            // Thin, medium, thick, matching line-style index 1 to 3.
            lineStyleList1.Append(outline1);
            lineStyleList1.Append(outline2);
            lineStyleList1.Append(outline3);

            // Three effect styles. The first two are shadow-only and the third adds a 3D scene and
            // a bevel.
            EffectStyleList effectStyleList1 = new EffectStyleList();

            EffectStyle effectStyle1 = new EffectStyle();
            EffectList effectList1 = new EffectList();

            // Sizes are in EMUs and the direction is in 60000ths of a degree. A blur of 40000 EMU
            // is about 3.15 pt, a distance of 20000 EMU about 1.57 pt, and 5400000 gives 90
            // degrees, so the shadow falls straight down. RotateWithShape false keeps it pointing
            // down when the shape is rotated.
            OuterShadow outerShadow1 = new OuterShadow(){ BlurRadius = 40000L, Distance = 20000L, Direction = 5400000, RotateWithShape = false };

            RgbColorModelHex rgbColorModelHex71 = new RgbColorModelHex(){ Val = "000000" };
            // The shadow color is black. Alpha 38000 gives 38% opacity, so the shadow stays
            // translucent.
            Alpha alpha7 = new Alpha(){ Val = 38000 };

            rgbColorModelHex71.Append(alpha7);

            outerShadow1.Append(rgbColorModelHex71);

            effectList1.Append(outerShadow1);

            effectStyle1.Append(effectList1);

            EffectStyle effectStyle2 = new EffectStyle();
            EffectList effectList2 = new EffectList();

            // This shadow is slightly farther away than the first (23000 EMU, about 1.81 pt) and a
            // little more transparent at 35% opacity.
            OuterShadow outerShadow2 = new OuterShadow(){ BlurRadius = 40000L, Distance = 23000L, Direction = 5400000, RotateWithShape = false };

            RgbColorModelHex rgbColorModelHex72 = new RgbColorModelHex(){ Val = "000000" };
            Alpha alpha8 = new Alpha(){ Val = 35000 };

            rgbColorModelHex72.Append(alpha8);

            outerShadow2.Append(rgbColorModelHex72);

            effectList2.Append(outerShadow2);

            effectStyle2.Append(effectList2);

            EffectStyle effectStyle3 = new EffectStyle();

            EffectList effectList3 = new EffectList();

            // This shadow matches the second effect style exactly. What sets the third style apart
            // is the scene and shape properties appended after it.
            OuterShadow outerShadow3 = new OuterShadow(){ BlurRadius = 40000L, Distance = 23000L, Direction = 5400000, RotateWithShape = false };

            RgbColorModelHex rgbColorModelHex73 = new RgbColorModelHex(){ Val = "000000" };
            Alpha alpha9 = new Alpha(){ Val = 35000 };

            rgbColorModelHex73.Append(alpha9);

            outerShadow3.Append(rgbColorModelHex73);

            effectList3.Append(outerShadow3);

            Scene3DType scene3DType1 = new Scene3DType();

            // The orthographic front camera with zero latitude, longitude and revolution views the
            // shape face-on without perspective, so the shape keeps its flat outline.
            Camera camera1 = new Camera(){ Preset = PresetCameraValues.OrthographicFront };

            DocumentFormat.OpenXml.Drawing.Rotation rotation3 = new DocumentFormat.OpenXml.Drawing.Rotation(){ Latitude = 0, Longitude = 0, Revolution = 0 };

            camera1.Append(rotation3);

            // A three-point light rig lit from the top. Revolution 1200000 / 60000 = 20 degrees
            // turns the rig about the viewing axis.
            LightRig lightRig1 = new LightRig(){ Rig = LightRigValues.ThreePoints, Direction = LightRigDirectionValues.Top };
            DocumentFormat.OpenXml.Drawing.Rotation rotation4 = new DocumentFormat.OpenXml.Drawing.Rotation(){ Latitude = 0, Longitude = 0, Revolution = 1200000 };

            lightRig1.Append(rotation4);

            scene3DType1.Append(camera1);
            scene3DType1.Append(lightRig1);

            Shape3DType shape3DType1 = new Shape3DType();
            // The top bevel is 63500 EMU wide (5 pt) and 25400 EMU high (2 pt), giving raised
            // edges under the light rig.
            BevelTop bevelTop2 = new BevelTop(){ Width = 63500L, Height = 25400L };

            shape3DType1.Append(bevelTop2);

            // Within an effect style the effect list must precede the scene and the shape
            // properties. Effect styles 1 and 2 carry only the list.
            effectStyle3.Append(effectList3);
            effectStyle3.Append(scene3DType1);
            effectStyle3.Append(shape3DType1);

            effectStyleList1.Append(effectStyle1);
            effectStyleList1.Append(effectStyle2);
            effectStyleList1.Append(effectStyle3);

            // Background fills are selected through index values starting at 1001 rather than 1,
            // so entry 1 here answers to 1001. The list follows the same solid, gradient, gradient
            // pattern as the shape fills.
            BackgroundFillStyleList backgroundFillStyleList1 = new BackgroundFillStyleList();

            SolidFill solidFill6 = new SolidFill();
            SchemeColor schemeColor12 = new SchemeColor(){ Val = SchemeColorValues.PhColor };

            solidFill6.Append(schemeColor12);

            GradientFill gradientFill3 = new GradientFill(){ RotateWithShape = true };

            GradientStopList gradientStopList3 = new GradientStopList();

            GradientStop gradientStop7 = new GradientStop(){ Position = 0 };

            SchemeColor schemeColor13 = new SchemeColor(){ Val = SchemeColorValues.PhColor };
            // Stop at 0: the placeholder color kept at 40% toward white, with saturation
            // multiplied 3.5 times.
            Tint tint11 = new Tint(){ Val = 40000 };
            SaturationModulation saturationModulation12 = new SaturationModulation(){ Val = 350000 };

            schemeColor13.Append(tint11);
            schemeColor13.Append(saturationModulation12);

            gradientStop7.Append(schemeColor13);

            GradientStop gradientStop8 = new GradientStop(){ Position = 40000 };

            SchemeColor schemeColor14 = new SchemeColor(){ Val = SchemeColorValues.PhColor };
            Tint tint12 = new Tint(){ Val = 45000 };
            // Transforms apply in the order appended. The color is first tinted to 45%, then
            // shaded to 99%, which darkens it only slightly, and then its saturation is raised 3.5
            // times.
            Shade shade3 = new Shade(){ Val = 99000 };
            SaturationModulation saturationModulation13 = new SaturationModulation(){ Val = 350000 };

            schemeColor14.Append(tint12);
            schemeColor14.Append(shade3);
            schemeColor14.Append(saturationModulation13);

            gradientStop8.Append(schemeColor14);

            GradientStop gradientStop9 = new GradientStop(){ Position = 100000 };

            SchemeColor schemeColor15 = new SchemeColor(){ Val = SchemeColorValues.PhColor };
            // The end stop goes dark: shade 20000 keeps only 20% of the color, with saturation
            // raised 2.55 times.
            Shade shade4 = new Shade(){ Val = 20000 };
            SaturationModulation saturationModulation14 = new SaturationModulation(){ Val = 255000 };

            schemeColor15.Append(shade4);
            schemeColor15.Append(saturationModulation14);

            gradientStop9.Append(schemeColor15);

            gradientStopList3.Append(gradientStop7);
            gradientStopList3.Append(gradientStop8);
            gradientStopList3.Append(gradientStop9);

            // A path gradient with a circle path radiates from a focus point outward, rather than
            // running along a line.
            PathGradientFill pathGradientFill1 = new PathGradientFill(){ Path = PathShadeValues.Circle };
            // Values are insets in thousandths of a percent from each edge. Left and right at 50%
            // meet at the horizontal center. Top -80% starts 80% of the height above the top edge,
            // and bottom 180% ends 180% up from the bottom, which is also 80% above the top. The
            // focus is a point centered above the shape.
            FillToRectangle fillToRectangle1 = new FillToRectangle(){ Left = 50000, Top = -80000, Right = 50000, Bottom = 180000 };

            pathGradientFill1.Append(fillToRectangle1);

            gradientFill3.Append(gradientStopList3);
            gradientFill3.Append(pathGradientFill1);

            GradientFill gradientFill4 = new GradientFill(){ RotateWithShape = true };

            GradientStopList gradientStopList4 = new GradientStopList();

            GradientStop gradientStop10 = new GradientStop(){ Position = 0 };

            SchemeColor schemeColor16 = new SchemeColor(){ Val = SchemeColorValues.PhColor };
            // A two-stop radial gradient runs from a pale tint (80%) at the focus to a deep shade
            // (30%) at the rim.
            Tint tint13 = new Tint(){ Val = 80000 };
            SaturationModulation saturationModulation15 = new SaturationModulation(){ Val = 300000 };

            schemeColor16.Append(tint13);
            schemeColor16.Append(saturationModulation15);

            gradientStop10.Append(schemeColor16);

            GradientStop gradientStop11 = new GradientStop(){ Position = 100000 };

            SchemeColor schemeColor17 = new SchemeColor(){ Val = SchemeColorValues.PhColor };
            Shade shade5 = new Shade(){ Val = 30000 };
            SaturationModulation saturationModulation16 = new SaturationModulation(){ Val = 200000 };

            schemeColor17.Append(shade5);
            schemeColor17.Append(saturationModulation16);

            gradientStop11.Append(schemeColor17);

            gradientStopList4.Append(gradientStop10);
            gradientStopList4.Append(gradientStop11);

            PathGradientFill pathGradientFill2 = new PathGradientFill(){ Path = PathShadeValues.Circle };
            // All four insets at 50% collapse the focus rectangle to the exact center, so this
            // gradient radiates evenly from the middle.
            FillToRectangle fillToRectangle2 = new FillToRectangle(){ Left = 50000, Top = 50000, Right = 50000, Bottom = 50000 };

            pathGradientFill2.Append(fillToRectangle2);

            gradientFill4.Append(gradientStopList4);
            gradientFill4.Append(pathGradientFill2);

            // Background index 1001, 1002 and 1003 resolve to the solid fill, the off-center
            // radial gradient and the centered radial gradient.
            backgroundFillStyleList1.Append(solidFill6);
            backgroundFillStyleList1.Append(gradientFill3);
            backgroundFillStyleList1.Append(gradientFill4);

            // Fill, line, effect, background fill: the sequence the format scheme's schema
            // requires.
            formatScheme2.Append(fillStyleList1);
            formatScheme2.Append(lineStyleList1);
            formatScheme2.Append(effectStyleList1);
            formatScheme2.Append(backgroundFillStyleList1);

            // The schemes are attached only after each has been fully built. Building and linking
            // are independent steps, so the order of construction above does not matter, only the
            // order of these appends.
            themeElements2.Append(colorScheme2);
            themeElements2.Append(fontScheme2);
            themeElements2.Append(formatScheme2);
            // Both elements are added with no children. They keep the theme's child sequence
            // complete: theme elements, object defaults, extra color schemes.
            ObjectDefaults objectDefaults2 = new ObjectDefaults();
            ExtraColorSchemeList extraColorSchemeList2 = new ExtraColorSchemeList();

            // This completes the whole tree in memory. Nothing outside the method has been touched
            // so far.
            theme2.Append(themeElements2);
            theme2.Append(objectDefaults2);
            theme2.Append(extraColorSchemeList2);

            // The only use of the parameter. The built tree is set as the part's root element and
            // replaces any root it had before; the SDK writes it out when the package is saved. A
            // null part throws here, after all construction is done.
            themePart1.Theme = theme2;
        }
    }
}
#pragma warning restore 1591
