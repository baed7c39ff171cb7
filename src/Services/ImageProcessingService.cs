/*
 * Finds a template bitmap in the latest screen capture using OpenCV normalized correlation
 * matching, and publishes the outcome through bindable properties: the hit point, the match box
 * corners, the count, the min and max scores and the points of all hits. SimpleImageSearch crops
 * the capture to a chosen area and can mask template pixels by brightness. It then thresholds the
 * score map, picks a match, and retries every 100 ms until it succeeds or waitMS has passed.
 * HPPercent measures the red share of a fixed bar region and stores it on the LogService. Both
 * methods take _lock, and both refresh the capture before reading it.
 */
using DevExpress.Mvvm;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using DRATEREX.Core;
using DRATEREX.MVVM.ViewModels;
using Point = System.Drawing.Point;

namespace DRATEREX.MVVM.Services
{
    public class ImageProcessingService : BindableBase
    {
        #region Konstruktor

        private ScreenCaptureService _screenCaptureService;
        private LogService _logService;

        public ImageProcessingService(ScreenCaptureService screenCaptureService, LogService logService)
        {
            _screenCaptureService = screenCaptureService;
            _logService = logService;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Random point inside the central half of the chosen match box, in full-capture pixels;
        /// reset to (0,0) when a pass finds nothing.
        /// </summary>
        private Point _FoundCoords = new Point(0, 0);

        public Point FoundCoords
        {
            get => _FoundCoords;
            set
            {
                if (_FoundCoords == value) return;
                _FoundCoords = value;
                RaisePropertyChanged(nameof(FoundCoords));
            }
        }

        /// <summary>
        /// Top-left corner of the chosen match box, offset by the search area's origin.
        /// </summary>
        private Point _FoundCoordsLT = new Point(0, 0);

        public Point FoundCoordsLT
        {
            get => _FoundCoordsLT;
            set
            {
                if (_FoundCoordsLT == value) return;
                _FoundCoordsLT = value;
                RaisePropertyChanged(nameof(FoundCoordsLT));
            }
        }

        /// <summary>
        /// Bottom-right corner, one template width and height past FoundCoordsLT.
        /// </summary>
        private Point _FoundCoordsRB = new Point(0, 0);

        public Point FoundCoordsRB
        {
            get => _FoundCoordsRB;
            set
            {
                if (_FoundCoordsRB == value) return;
                _FoundCoordsRB = value;
                RaisePropertyChanged(nameof(FoundCoordsRB));
            }
        }

        /// <summary>
        /// Number of score-map positions above the threshold; one visible match can add several
        /// neighbouring positions.
        /// </summary>
        private int _FoundResultsCount = 0;

        public int FoundResultsCount
        {
            get => _FoundResultsCount;
            set
            {
                if (_FoundResultsCount == value) return;
                _FoundResultsCount = value;
                RaisePropertyChanged(nameof(FoundResultsCount));
            }
        }

        /// <summary>
        /// Cleared on every pass and filled only when several positions pass in multi-match mode.
        /// </summary>
        private ObservableCollection<Point> _FoundMultiCoords = new ObservableCollection<Point>();

        public ObservableCollection<Point> FoundMultiCoords
        {
            get => _FoundMultiCoords;
            set
            {
                if (Equals(_FoundMultiCoords, value)) return;
                _FoundMultiCoords = value;
                RaisePropertyChanged(nameof(FoundMultiCoords));
            }
        }

        /// <summary>
        /// Taken from the thresholded score map, so this is 0 unless every position passed the
        /// threshold.
        /// </summary>
        private double _FindImageMinVal = 0;

        public double FindImageMinVal
        {
            get => _FindImageMinVal;
            set
            {
                if (_FindImageMinVal == value) return;
                _FindImageMinVal = value;
                RaisePropertyChanged(nameof(FindImageMinVal));
            }
        }

        private double _FindImageMaxVal = 0;

        public double FindImageMaxVal
        {
            get => _FindImageMaxVal;
            set
            {
                if (_FindImageMaxVal == value) return;
                _FindImageMaxVal = value;
                RaisePropertyChanged(nameof(FindImageMaxVal));
            }
        }

        /// <summary>
        /// Set false at the start of each pass and true only just before a successful return.
        /// </summary>
        private bool _Result = false;

        public bool Result
        {
            get => _Result;
            set
            {
                if (_Result == value) return;
                _Result = value;
                RaisePropertyChanged(nameof(Result));
            }
        }

        #endregion

        #region Simple Image Search
        /// <summary>
        /// Shared by both public methods, so a search and an HP reading never refresh the capture
        /// or write these properties at the same time.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// customCoords is [left, top, right, bottom] in capture pixels. With onlyOneMatch, success
        /// needs exactly one position above the threshold. Exceptions end the search with false.
        /// </summary>
        public bool SimpleImageSearch(Bitmap imageTemplate,
                              SearchArea searchArea = SearchArea.Full,
                              double threshold = 0.97,
                              bool onlyOneMatch = true,
                              int waitMS = 0,
                              int[] customCoords = null,
                              bool selectRandomMatch = true,
                              int maskMinBlack = 0,   // Minimal schwarz (0-255)
                              int maskMaxWhite = 255) // Maximal weiß (0-255)
        {
            lock (_lock)
            {
                try
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    Random random = new Random();

                    // Each pass takes a fresh capture, so a match that appears during the wait is
                    // found on a later pass.
                    while (true)
                    {
                        Result = false;
                        bool foundMatch = false;

                        // Update the Picture                
                        _screenCaptureService.UpdatePicture();

                        int actualWidth = _screenCaptureService.Picture.Width;
                        int actualHeight = _screenCaptureService.Picture.Height;

                        // Berechne Suchbereiche basierend auf TATSÄCHLICHER Größe
                        int[] imgCoords;
                        // Each case yields [left, top, right, bottom] from the current capture
                        // size; for 1280x720, Center gives [320, 180, 960, 540].
                        switch (searchArea)
                        {
                            case SearchArea.Left: // Suche auf der linken Hälfte
                                imgCoords = new[] { 0, 0, actualWidth / 2, actualHeight };
                                break;

                            case SearchArea.Top: // Suche auf der oberen Hälfte
                                imgCoords = new[] { 0, 0, actualWidth, actualHeight / 2 };
                                break;

                            case SearchArea.Right: // Suche auf der rechten Hälfte
                                imgCoords = new[] { actualWidth / 2, 0, actualWidth, actualHeight };
                                break;

                            case SearchArea.Bottom: // Suche auf der unteren Hälfte
                                imgCoords = new[] { 0, actualHeight / 2, actualWidth, actualHeight };
                                break;

                            case SearchArea.LeftTop:
                                imgCoords = new[] { 0, 0, actualWidth / 2, actualHeight / 2 };
                                break;

                            case SearchArea.RightTop:
                                imgCoords = new[] { actualWidth / 2, 0, actualWidth, actualHeight / 2 };
                                break;

                            case SearchArea.RightBottom:
                                imgCoords = new[] { actualWidth / 2, actualHeight / 2, actualWidth, actualHeight };
                                break;

                            case SearchArea.LeftBottom:
                                imgCoords = new[] { 0, actualHeight / 2, actualWidth / 2, actualHeight };
                                break;

                            case SearchArea.Center:
                                imgCoords = new[] { actualWidth / 4, (int)(actualHeight * 0.25), (int)(actualWidth * 0.75), (int)(actualHeight * 0.75) };
                                break;

                            case SearchArea.TopCenter:
                                imgCoords = new[] { actualWidth / 4, 0, (int)(actualWidth * 0.75), actualHeight / 2 };
                                break;

                            case SearchArea.BottomCenter:
                                imgCoords = new[] { actualWidth / 4, actualHeight / 2, (int)(actualWidth * 0.75), actualHeight };
                                break;

                            // The fallback is written back to the parameter, so later passes reuse
                            // it.
                            case SearchArea.Custom:
                                if (customCoords == null)
                                    customCoords = new[] { 0, 0, actualWidth, actualHeight }; // Fallback auf Vollbild im GameResolutionMode

                                imgCoords = customCoords;
                                break;

                            default: // Full
                                imgCoords = new[] { 0, 0, actualWidth, actualHeight };
                                break;
                        }


                        using Mat picture = _screenCaptureService.Picture.ToMat();
                        using Mat imgSrcRaw = new Mat(picture, new Rect(new OpenCvSharp.Point(imgCoords[0], imgCoords[1]), new OpenCvSharp.Size(imgCoords[2] - imgCoords[0], imgCoords[3] - imgCoords[1])));
                        picture.Dispose();

                        using Mat imgSource = new Mat();
                        using Mat imgTemplate = imageTemplate.ToMat();
                        using Mat imgTemp = new Mat();
                        using Mat matchResult = new Mat();
                        using Mat threshImg = new Mat();

                        // Convert color channel order
                        Cv2.CvtColor(imgSrcRaw, imgSource, ColorConversionCodes.BGR2RGB);
                        imgSrcRaw.Dispose();
                        Cv2.CvtColor(imgTemplate, imgTemp, ColorConversionCodes.BGR2RGB);
                        imgTemplate.Dispose();

                        // Datenbasierte Pixel-Filterung
                        if (maskMinBlack > 0 || maskMaxWhite < 255)
                        {
                            // 1. Template in Graustufen konvertieren
                            using Mat grayTemplate = new Mat();
                            using Mat mask = new Mat();

                            Cv2.CvtColor(imgTemp, grayTemplate, ColorConversionCodes.RGB2GRAY);

                            // 2. Maske aus der Schwarz-Schwelle erstellen
                            if (maskMinBlack > 0)
                            {
                                // Gray template pixels above maskMinBlack become 255 and take part
                                // in matching; with 30, a pixel of 30 is left out and 31 is kept.
                                Cv2.Threshold(grayTemplate, mask,
                                    maskMinBlack, 255, ThresholdTypes.Binary);
                            }

                            // 3. Maske mit der Weiß-Schwelle neu erstellen
                            if (maskMaxWhite < 255)
                            {
                                // This call rewrites the mask with both bounds: template pixels
                                // brighter than maskMaxWhite, or not brighter than a set
                                // maskMinBlack, become 0 and are left out of matching.
                                Cv2.InRange(grayTemplate, maskMinBlack > 0 ? maskMinBlack + 1 : 0,
                                    maskMaxWhite, mask);
                            }

                            // 4. TemplateMatch mit Maske durchführen
                            Cv2.MatchTemplate(imgSource, imgTemp, matchResult, TemplateMatchModes.CCoeffNormed, mask);
                            // Flat screen areas give 0/0 under a mask; those positions count as no match.
                            Cv2.PatchNaNs(matchResult);

                            grayTemplate.Dispose();
                            mask.Dispose();
                        }
                        else
                        {
                            // Standard-Template-Matching ohne Daten-Filterung
                            Cv2.MatchTemplate(imgSource, imgTemp, matchResult, TemplateMatchModes.CCoeffNormed);
                        }
                        imgSource.Dispose();

                        // Apply threshold
                        Cv2.Threshold(matchResult, threshImg, threshold, 255, ThresholdTypes.Tozero);
                        matchResult.Dispose();

                        // Count non-zero pixels
                        int count = Cv2.CountNonZero(threshImg);
                        List<OpenCvSharp.Point> matchPositionsList = new List<OpenCvSharp.Point>();
                        FoundResultsCount = count;
                        // Cleared even on passes that record nothing, so the collection never
                        // mixes results from different captures.
                        FoundMultiCoords.Clear();

                        double minVal, maxVal;
                        OpenCvSharp.Point minLoc, maxLoc;

                        // Begin of if only one match should be considered
                        if (!onlyOneMatch)
                        {
                            // Collects hits one by one: take the highest score, record it, and
                            // flood-fill its seed (and connected positions with the same score) to
                            // 0. Then search again until no score above the threshold remains. The
                            // first entry is the strongest.
                            if (count > 1)
                            {
                                // Find all matches
                                while (true)
                                {
                                    Cv2.MinMaxLoc(threshImg, out minVal, out maxVal, out minLoc, out maxLoc);

                                    if (maxVal > threshold)
                                    {
                                        matchPositionsList.Add(maxLoc);
                                        Cv2.FloodFill(threshImg, maxLoc, new Scalar());
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                // A random pick spreads the chosen hit across equal candidates;
                                // otherwise the highest-scoring position wins.
                                if (selectRandomMatch)
                                    maxLoc = matchPositionsList[random.Next(0, matchPositionsList.Count)];
                                else
                                    maxLoc = matchPositionsList[0];
                            }
                            else
                            {
                                // With a single position, the list stays empty, so
                                // FoundMultiCoords stays empty as well.
                                Cv2.MinMaxLoc(threshImg, out minVal, out maxVal, out minLoc, out maxLoc);
                            }

                        }
                        else
                        {
                            Cv2.MinMaxLoc(threshImg, out minVal, out maxVal, out minLoc, out maxLoc);
                        }
                        // End of if only one match should be considered
                        threshImg.Dispose();


                        // Calculate the matching point and add to matching points list
                        foreach (var lMatch in matchPositionsList)
                        {
                            // The point is drawn from the middle half of the template-sized box. A
                            // 40x20 template at (100,50) in an area starting at (640,0) gives X in
                            // 750..769 and Y in 55..64, since the upper bound is exclusive.
                            int tComputeRandomX = random.Next(lMatch.X + imgCoords[0] + imgTemp.Width / 4, lMatch.X + imgCoords[0] + imgTemp.Width - imgTemp.Width / 4);
                            int tComputeRandomY = random.Next(lMatch.Y + imgCoords[1] + imgTemp.Height / 4, lMatch.Y + imgCoords[1] + imgTemp.Height - imgTemp.Height / 4);
                            FoundMultiCoords.Add(new Point(tComputeRandomX, tComputeRandomY));
                        }
                        // After the multi-match loop these come from its last call, made on the
                        // cleared map.
                        FindImageMinVal = minVal;
                        FindImageMaxVal = maxVal;

                        // Make sure a match has been found and validate that the match probability is above the defined threshold
                        // FindImageMaxVal >= threshold durch count > 0 => sonst sagt er "true", auch wenn gar nichts gefunden wurde
                        if (count > 0)
                        {
                            foundMatch = true;

                            // Several positions above the threshold count as ambiguous here, so
                            // the pass fails and retries.
                            if (onlyOneMatch)
                            {
                                if (count == 1)
                                    foundMatch = true;
                                else
                                    foundMatch = false;
                            }
                        }

                        if (foundMatch)
                        {
                            // Calculate matching point and return
                            var x = random.Next(maxLoc.X + imgCoords[0] + imgTemp.Width / 4, maxLoc.X + imgCoords[0] + imgTemp.Width - imgTemp.Width / 4);
                            var y = random.Next(maxLoc.Y + imgCoords[1] + imgTemp.Height / 4, maxLoc.Y + imgCoords[1] + imgTemp.Height - imgTemp.Height / 4);
                            FoundCoords = new Point(x, y);

                            // Calculate Left-Top
                            var x1 = maxLoc.X + imgCoords[0];
                            var y1 = maxLoc.Y + imgCoords[1];
                            FoundCoordsLT = new Point(x1, y1);

                            // Calculate Right-Bottom
                            var x2 = maxLoc.X + imgCoords[0] + imgTemp.Width;
                            var y2 = maxLoc.Y + imgCoords[1] + imgTemp.Height;
                            FoundCoordsRB = new Point(x2, y2);
                        }
                        else
                        {
                            // Coordinates are zeroed on a miss so no earlier hit survives into a
                            // failed pass.
                            FoundCoords = new Point(0, 0);
                            FoundCoordsLT = new Point(0, 0);
                            FoundCoordsRB = new Point(0, 0);
                        }
                        imgTemp.Dispose();


                        // A waitMS of 0 gives a single attempt; otherwise the method sleeps 100 ms
                        // and recaptures until waitMS has elapsed.
                        if (foundMatch == true)
                        {
                            Result = true;
                            return true;
                        }
                        else
                            if (sw.ElapsedMilliseconds >= waitMS)
                        {
                            break;

                        }
                        else
                        {
                            Thread.Sleep(100);

                        }
                    }

                    // Reached when the wait expired without a successful pass.
                    return false;
                }
                catch
                {
                    // Handle exceptions internally without throwing
                }

                // Reached only through the exception handler; Result was set false at the start of
                // the failing pass.
                return false;
            }
        }
        #endregion

        #region HP Percent
        /// <summary>
        /// The HP bar in the 1280x720 client.
        /// </summary>
        private static readonly Rect HpBar = new Rect(20, 15, 240, 10);

        /// <summary>
        /// Writes the red share (0-100) of the HP bar to LogService.HpPercent.
        /// </summary>
        public void HPPercent()
        {
            // Unlike SimpleImageSearch, this method does not catch failures, such as a capture
            // smaller than the bar rectangle; they reach the caller.
            lock (_lock)
            {
                _screenCaptureService.UpdatePicture();

                using Mat picture = _screenCaptureService.Picture.ToMat();
                using Mat bar = new Mat(picture, HpBar);
                using Mat red = new Mat();
                // BGRA: red above 150, green and blue below 100
                Cv2.InRange(bar, new Scalar(0, 0, 150, 0), new Scalar(100, 100, 255, 255), red);
                // Integer math truncates: 1800 red pixels of 2400 give 75, and 1799 give 74.
                _logService.HpPercent = Cv2.CountNonZero(red) * 100 / (HpBar.Width * HpBar.Height);
            }
        }
        #endregion

        #region SearchArea Enum

        /// <summary>
        /// Full is the default parameter value and also the switch's default branch, so any value
        /// without its own case searches the whole capture.
        /// </summary>
        public enum SearchArea
        {
            Full,
            Left,
            Top,
            Right,
            Bottom,
            LeftTop,
            RightTop,
            RightBottom,
            LeftBottom,
            Center,
            TopCenter,
            BottomCenter,
            Custom
        }
        #endregion
    }
}
