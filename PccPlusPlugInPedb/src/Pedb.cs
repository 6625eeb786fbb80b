/*
 * Builds two chart images for one mail-merge record and saves them as WHGraph.bmp and FOCnBMI.bmp
 * in a fixed data directory. MergeSetup deletes any earlier copies, reads the backslash-delimited
 * merge field "b1" and passes its pieces to DrawGraphs. DrawGraphs picks GIF chart templates by
 * age and gender, loads them through LoadGifImage and plots each measurement as a small circle,
 * then saves and disposes everything. A failure while plotting falls back to blank templates and
 * is logged through Template(), which FormSetup supplies. Other failures delete the outputs and
 * surface as a print-service exception. The remaining interface hooks do nothing or return true.
 */
using System;
using PccPlus.Core;
using PccPlus.Service;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PccPlus.PlugIn.Pedb
{
    public class Pedb : PccTemplatePlugInBase, PccTemplatePlugIn
    {
        /// <summary>
        /// Every template GIF is read from this directory and both BMP outputs are written here,
        /// always by appending a backslash and a file name.
        /// </summary>
        private string imagePath = @"C:\Program Files\CALDERIX\CALDERIX Forms Print Service\Data";

        public Pedb()
            : base()
        {}

        /// <summary>
        /// Twips are 1/1440 inch, so pixels = dpi * twips / 1440; at 96 dpi, 2600 twips gives
        /// 173.33 px.
        /// </summary>
        protected float ConvertHoriztontalTwipsToPixels(Image anImage, float twips)
        {
            return anImage.HorizontalResolution * twips / 1440f;
        }

        protected float ConvertVerticalTwipsToPixels(Image anImage, float twips)
        {
            return anImage.VerticalResolution * twips / 1440f;
        }

        /// <summary>
        /// DrawEllipse takes a bounding box, so the top-left corner is shifted back by the radius:
        /// centre (100,200) with radius 3 gives the box (97,197,6,6).
        /// </summary>
        protected void DrawCircle(Graphics aGraphics, Pen aPen, float xCenter, float yCenter, float radius)
        {
            aGraphics.DrawEllipse(aPen, xCenter - radius, yCenter - radius, radius * 2, radius * 2);
        }

        /// <summary>
        /// Deletes only when the file exists, so a missing file is not an error.
        /// </summary>
        public void CleanBmpFile(string aString)
        {
            string fullFilename = imagePath + @"\" + aString;
            if (File.Exists(fullFilename))
                File.Delete(fullFilename);
        }

        /// <summary>
        /// Old outputs are removed first so a failed record cannot leave the previous record's
        /// graphs behind. Any exception removes them again and is rethrown with its full text and
        /// code -13.
        /// </summary>
        public void MergeSetup(PccPlusMailMerge aMerge)
        {
            try
            {
                CleanBmpFile("FOCnBMI.bmp");
                CleanBmpFile("WHGraph.bmp");

                // Field lookup ignores case. The value is split on backslashes into the pieces
                // DrawGraphs indexes.
                string codedData = aMerge.MergeData().GetCaseInsensitive("b1");
                DrawGraphs(RpmsString.BackslashPeices(codedData));
            }
            catch (Exception e)
            {
                CleanBmpFile("FOCnBMI.bmp");
                CleanBmpFile("WHGraph.bmp");
                throw new PccPlusPrintServiceException(e.ToString(), -13);
            }
        }

        /// <summary>
        /// Pieces used: [0] name, [1] age, [3] gender, [4] a flag that is on when non-empty, and
        /// [5] the pipe-separated points. Gender must be exactly "Male" or "Female"
        /// (case-sensitive); anything else selects the blank template. A non-numeric age throws
        /// here, before any image is loaded.
        /// </summary>
        private void DrawGraphs(String[] rawData)
        {
            String name = rawData[0];
            float age = float.Parse(rawData[1]);
            String gender = rawData[3];
            Boolean isMale = gender.Equals("Male");
            Boolean isFemale = gender.Equals("Female");

            String whGraphFilename;
            String bmiAndFocGraphFilename;
            String noGraph = "nograph.gif";

            Image graphImage;
            Image bmiAndFocGraphImage;
            Image bmiGraphImage;
            Graphics graphObject;
            Graphics bmiAndFocGraphObject;
            Graphics bmiGraphObject;
            Font aFont = new Font("tahoma", 10, FontStyle.Bold);
            Brush aBrush = Brushes.Black;
            Pen aPen = new Pen(aBrush, 1);

            // Ages up to 35 take this branch and return early; larger ages fall through to the
            // second chart set below.
            if (age <= 35)
            {
                if (isFemale)
                    whGraphFilename = "GirlsWHfinal.gif";
                else if (isMale)
                    whGraphFilename = "BoysWHfinal.gif";
                else whGraphFilename = noGraph;

                Boolean includeHcForBmi = false;
                // Up to 18, the FOC chart is used, and points are plotted on it only when piece
                // [4] is non-empty. From 18 to 35, the second output is the blank image with
                // nothing drawn on it.
                if (age <= 18)
                {
                    includeHcForBmi = rawData[4].Length>0;
                    if (isFemale)
                        bmiAndFocGraphFilename = "GirlsFOCfinal.gif";
                    else if (isMale)
                        bmiAndFocGraphFilename = "BoysFOCfinal.gif";
                    else bmiAndFocGraphFilename = noGraph;
                }
                else
                {
                    includeHcForBmi = false;
                    bmiAndFocGraphFilename = noGraph;
                }

                // These loads sit outside the try, so a missing template propagates to MergeSetup
                // rather than to the fallback below.
                bmiAndFocGraphImage = LoadGifImage(imagePath + @"\" + bmiAndFocGraphFilename);
                bmiAndFocGraphObject=Graphics.FromImage(bmiAndFocGraphImage);

                graphImage = LoadGifImage(imagePath + @"\" + whGraphFilename);
                graphObject = Graphics.FromImage(graphImage);

                // Text positions are given in twips and converted with the image's own resolution.
                graphObject.DrawString("Name: " + name, aFont, aBrush,
                    ConvertHoriztontalTwipsToPixels(graphImage, 2600),
                    ConvertVerticalTwipsToPixels(graphImage, 7500));
                graphObject.DrawString("Date: " + DateTime.Now.ToShortDateString(), aFont, aBrush,
                    ConvertHoriztontalTwipsToPixels(graphImage, 2800),
                    ConvertVerticalTwipsToPixels(graphImage, 7750));

                var codedDataArray = rawData[5];

                var individiualPoints = RpmsString.PipePeices(codedDataArray);

                int bubbleSize = 2;

                String heightPoint;
                float heightAgePoint;
                float wt;
                String wtPoint;
                float graphAge;
                float wtPointFloat;
                String focOrBmiPoint;

                try
                {
                    foreach (var point in individiualPoints)
                    {
                        var dataPoint = RpmsString.TildaPeices(point);
                        // Each point is tilde-separated as [1] age, [2] height, [4] weight, [6]
                        // FOC/BMI. Points with fewer than seven pieces, including empty pipe
                        // pieces, are skipped silently.
                        if (dataPoint.Length >= 7)
                        {
                            heightAgePoint = float.Parse(dataPoint[1]);
                            heightPoint = dataPoint[2];
                            wtPoint = dataPoint[4];
                            focOrBmiPoint = dataPoint[6];

                            // The x position is shared by the height and weight marks: point age
                            // 10 gives 44 + 89.5 = 133.5.
                            graphAge = 44 + (heightAgePoint * 8.95f);

                            if (heightPoint.Length > 0)
                            {
                                float height = float.Parse(heightPoint);
                                // Y grows downward, so larger values sit higher: height 10 gives
                                // 569 - 253.725 = 315.275.
                                float heightPointFloat = 569 - (height * 25.3725f);
                                aPen.Width = bubbleSize;
                                DrawCircle(graphObject, aPen, graphAge, heightPointFloat, 3);
                            }
                            if (wtPoint.Length > 0)
                            {
                                wt = float.Parse(wtPoint);
                                // Weight 20 gives 544 - 101.2 = 442.8.
                                wtPointFloat = 544f - (wt * 5.06f);
                                aPen.Width = bubbleSize;
                                DrawCircle(graphObject, aPen, graphAge, wtPointFloat, 3);

                                aPen.Width = 1;
                                // A short diagonal stroke through the weight circle distinguishes
                                // it from a height circle on the same chart.
                                graphObject.DrawLine(aPen, graphAge + 4, wtPointFloat + 4,
                                    graphAge - 6, wtPointFloat - 6);
                            }
                            // Needs both the enabling flag from piece [4] and a non-empty value.
                            if (includeHcForBmi & focOrBmiPoint.Length > 0)
                            {
                                float foc = float.Parse(focOrBmiPoint);
                                graphAge = 41 + (heightAgePoint * 7.75f);
                                var focPointFloat = 825f - (foc * 14.79f);
                                aPen.Brush = Brushes.Black;
                                DrawCircle(bmiAndFocGraphObject, aPen, graphAge, focPointFloat, 3);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any parse error discards everything drawn so far, including name and date.
                    // Fresh blank templates replace it, so the saves below still write unmarked
                    // charts.
                    bmiAndFocGraphObject.Dispose();
                    bmiAndFocGraphImage.Dispose();
                    graphObject.Dispose();
                    graphImage.Dispose();
                    bmiAndFocGraphImage = LoadGifImage(imagePath + @"\" + bmiAndFocGraphFilename);
                    bmiAndFocGraphObject = Graphics.FromImage(bmiAndFocGraphImage);

                    graphImage = LoadGifImage(imagePath + @"\" + whGraphFilename);
                    graphObject = Graphics.FromImage(graphImage);

                    Template().Installation().Log().Debug(
                        "Unable to generate graphs, defaulting to blank graphs", e);
                }

                // The fixed output names overwrite whatever is there. The return keeps the second
                // chart set from running.
                bmiAndFocGraphImage.Save(imagePath + @"\FOCnBMI.bmp", System.Drawing.Imaging.ImageFormat.Bmp);
                graphImage.Save(imagePath + @"\WHGraph.bmp", System.Drawing.Imaging.ImageFormat.Bmp);
                bmiAndFocGraphObject.Dispose();
                bmiAndFocGraphImage.Dispose();
                graphObject.Dispose();
                graphImage.Dispose();
                aFont.Dispose();
                aPen.Dispose();
                return;
            }

            // Two to twenty years graphs
            if (isFemale)
            {
                whGraphFilename = "GirlsWL2to20Final.gif";
                bmiAndFocGraphFilename = "GirlsBMIfinal.gif";
            }
            else if (isMale)
            {
                whGraphFilename = "BoysWL2to20Final.gif";
                bmiAndFocGraphFilename = "BoysBMIfinal.gif";
            }
            else
            {
                whGraphFilename = noGraph;
                bmiAndFocGraphFilename = noGraph;
            }

            // Chart set for ages above 35. If gender is neither value, both outputs are the blank
            // image.
            bmiGraphImage = LoadGifImage(imagePath + @"\" + bmiAndFocGraphFilename);
            bmiGraphObject = Graphics.FromImage(bmiGraphImage);

            graphImage = LoadGifImage(imagePath + @"\" + whGraphFilename);
            graphObject = Graphics.FromImage(graphImage);
            {
                try
                {
                    graphObject.DrawString("Name: " + name, aFont, aBrush,
                        ConvertHoriztontalTwipsToPixels(graphImage, 100),
                        ConvertVerticalTwipsToPixels(graphImage, 10));
                    graphObject.DrawString("Date: " + DateTime.Now.ToShortDateString(), aFont, aBrush,
                        ConvertHoriztontalTwipsToPixels(graphImage, 100),
                        ConvertVerticalTwipsToPixels(graphImage, 1300));

                    var individiualPoints = RpmsString.PipePeices(rawData[5]);

                    foreach (var point in individiualPoints)
                    {
                        // Empty pipe pieces are skipped. Any other point indexes pieces 1, 2, 4
                        // and 6 directly, so a shorter point throws and ends in the blank-graph
                        // fallback below.
                        if (point.Length == 0) continue;

                        var dataPoint = RpmsString.TildaPeices(point);
                        var pointAge = float.Parse(dataPoint[1]);
                        var heightPoint = dataPoint[2];
                        var wtPoint = dataPoint[4];
                        var focOrBmiPoint = dataPoint[6];

                        // Height and weight are plotted only for point ages above 22: age 24 gives
                        // x = 7 + 24 * 18.1 / 12 = 43.2.
                        if (pointAge > 22)
                        {
                            var graphAge = 7 + (pointAge * 18.1f / 12);
                            if (heightPoint.Length > 0)
                            {
                                var height = float.Parse(heightPoint);
                                // Height 100 gives 554 - 343 = 211.
                                var heightPointFloat = 554 - (height * 3.43f);
                                aPen.Width = 2;
                                DrawCircle(graphObject, aPen, graphAge, heightPointFloat, 3);
                            }
                            if (wtPoint.Length > 0)
                            {
                                var wt = float.Parse(wtPoint);
                                // Weight 30 gives 674 - 102.3 = 571.7.
                                var wtPointFloat = 674 - (wt * 3.41f);
                                aPen.Width = 2;
                                DrawCircle(graphObject, aPen, graphAge, wtPointFloat, 3);

                                aPen.Width = 1;
                                graphObject.DrawLine(aPen, graphAge + 4, wtPointFloat + 4,
                                    graphAge - 6, wtPointFloat - 6);
                            }

                        }

                        // BMI is plotted for any point age with a value: age 36 gives x = -4.8 +
                        // 47.19 = 42.39, and BMI 16 gives y = 538 - 232.64 = 305.36.
                        if (focOrBmiPoint.Length > 0)
                        {
                            var graphAge = -4.8f + (pointAge * 15.73f / 12);
                            var bmi = float.Parse(focOrBmiPoint);
                            var bmiPointFloat = 538f - (bmi * 14.54f);
                            aPen.Brush = Brushes.Black;
                            aPen.Width = 2;
                            DrawCircle(bmiGraphObject, aPen, graphAge, bmiPointFloat, 3);
                        }
                    }

                    if (age < 24)
                    {
                        bmiGraphObject.Dispose();
                        bmiGraphImage.Dispose();
                        bmiGraphImage = LoadGifImage(imagePath + @"\" + noGraph);
                    }
                }
                catch (Exception e)
                {
                    // Same fallback as the first branch: blank templates are reloaded, the error
                    // is logged at debug level, and the saves still run.
                    bmiGraphObject.Dispose();
                    bmiGraphImage.Dispose();
                    graphObject.Dispose();
                    graphImage.Dispose();
                    bmiGraphImage = LoadGifImage(imagePath + @"\" + bmiAndFocGraphFilename);
                    bmiGraphObject = Graphics.FromImage(bmiGraphImage);

                    graphImage = LoadGifImage(imagePath + @"\" + whGraphFilename);
                    graphObject = Graphics.FromImage(graphImage);

                    Template().Installation().Log().Debug(
                        "Unable to generate graphs, defaulting to blank graphs", e);
                }

                // Both outputs are written whether plotting succeeded or fell back.
                graphImage.Save(imagePath + @"\WHGraph.bmp", System.Drawing.Imaging.ImageFormat.Bmp);
                bmiGraphImage.Save(imagePath + @"\FOCnBMI.bmp", System.Drawing.Imaging.ImageFormat.Bmp);
                bmiGraphObject.Dispose();
                bmiGraphImage.Dispose();
                graphObject.Dispose();
                graphImage.Dispose();
                aFont.Dispose();
                aPen.Dispose();
            }
        }

        /// <summary>
        /// Stores the template so DrawGraphs can reach the logger through Template().
        /// </summary>
        public void FormSetup(PccPlusTemplate aTemplate)
        {
            Template(aTemplate);
        }

        public Boolean RequiresMerge()
        {
            return true;
        }

        /// <summary>
        /// Nothing is cleaned up here; the BMPs stay on disk until the next MergeSetup deletes
        /// them.
        /// </summary>
        public void MergeTearDown(PccPlusMailMerge aMerge)
        {
        }

        /// <summary>
        /// Redraws the file onto a new 32bpp ARGB bitmap of the same pixel size, because
        /// Graphics.FromImage throws for indexed pixel formats such as typical GIFs. Disposing the
        /// source releases the lock Image.FromFile holds on the file. The caller owns the returned
        /// bitmap.
        /// </summary>
        public System.Drawing.Image LoadGifImage(String aString)
        {
            System.Drawing.Image anImage = System.Drawing.Image.FromFile(aString);
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(anImage.Width, 
                anImage.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);
            graphics.DrawImage(anImage, 0, 0);
            graphics.Dispose();
            anImage.Dispose();
            return bitmap;
        }

        /// <summary>
        /// The print and form teardown hooks do no work; all output is produced during MergeSetup.
        /// </summary>
        public void PrintSetup() 
        { 
        }
        public Boolean RequiresPrint()
        {
            return true;
        }
        public void PrintTearDown()
        {
        }
        public void FormTearDown() 
        {
        }
    }
}
