/*
 * Converts the drawing records in the inherited tables (gDraws with gRoomRec, gTateguRec,
 * gKabeRec, gBihinBlockRec and related arrays) into elements of a CadDoc. getCadDoc stores the
 * target document in cad and calls convCad. convCad converts the GaikouDraw records, then for kai
 * 1 to 3 selects a figure and converts that level's room, kabe and tategu records in that order.
 * convData dispatches each record on its masked drawType and adds the element it builds to cad.
 * Once every figure is filled, changeWallType turns opening tategu into stroke styles on the wall
 * and room segments they lie on. The isCorner, dp1 and points fields carry the first of a pair of
 * corner window records until the next type-3 tategu record completes it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Utils;
namespace IxbeZo.CadLib
{
    /// <summary>
    /// The entry point is getCadDoc. convData and the text branch of bihinCad add straight to cad,
    /// so cad must be set before they run. newLine, newPoly and newText only build and return an
    /// element.
    /// </summary>
    class ESZConverter : OldZumen
    {
        /// <summary>
        /// Target document. getCadDoc assigns it, and every converter adds elements to it, either
        /// appended or, for some rooms, inserted at the front.
        /// </summary>
        public CadDoc cad;

        /// <summary>
        /// Set when the first record of a type-3 tategu pair has been stored in points[0] and
        /// points[1]. The next type-3 record clears it and builds the combined element.
        /// </summary>
        private bool isCorner;
        /// <summary>
        /// gDraws index of the first record of a pending type-3 pair. Only its drawSub is read
        /// back, as the starting direction value for the combined element.
        /// </summary>
        private int dp1;

        /// <summary>
        /// cad must already be assigned. Records are converted in a fixed order: GaikouDraw records
        /// first, before any setFigure call, then each kai's rooms, kabe and tategu. Within a
        /// figure, elements are therefore added in that order, except for rooms that convData
        /// inserts at the front.
        /// </summary>
        public void convCad()
        {
            // Copies the module of the currently selected grid layer into the document settings
            // before any element is built.
            cad.CadSetting.Module = gGridLayer[gCurGridLayer].module;

            // These records are passed kai 0. They go into whichever figure cad has selected at
            // this point, because setFigure has not yet been called here.
            foreach (short dp in GaikouDraw())
            {
                convData(dp, 0);
            }
            // kai runs 1, 2, 3, and kaiName[kai - 1] supplies the figure name. Rooms are converted
            // before kabe and tategu so that all of a level's wall-bearing items exist in its
            // figure when changeWallType later searches it.
            for (int kai = 1; kai <= 3; kai++)
            {
                // The second argument is Basic.defaultFloor offset by kai - 1. For kai 2, for
                // example, it is Basic.defaultFloor + 1.
                cad.setFigure(kaiName[kai - 1], Basic.defaultFloor + kai - 1);
                foreach (short dp in reversRoomDraw(kai))
                {
                    convData(dp, kai);
                }
                foreach (short dp in reversKabeDraw(kai))
                {
                    convData(dp, kai);
                }
                foreach (short dp in reversTateguDraw(kai))
                {
                    convData(dp, kai);
                }
            }
            // Reselects the figure named by kaiName[0], so the document ends with the first
            // level's figure selected rather than the last one converted.
            cad.setFigure(kaiName[0]);
        }

        /// <summary>
        /// Maps a stored style number to the editor's dash index through a fixed table: 0→0, 1→3,
        /// 2→2, 3→4, 4→5. st must be 0 to 4, because any other value indexes past the array and
        /// throws IndexOutOfRangeException.
        /// </summary>
        private int convDashStyle(int st)
        {
            return new int[] { 0, 3, 2, 4, 5 }[st];
        }
        /// <summary>
        /// Zero or negative widths become 1, and positive widths pass through. For example, 0 gives
        /// 1 and 3 gives 3, so a record with no width still draws a visible stroke.
        /// </summary>
        private double convPenSize(int w)
        {
            return (w <= 0) ? 1 : w;
        }
        /// <summary>
        /// Overload without a placement point. Text records found in the block keep their own
        /// stored location.
        /// </summary>
        protected CadFigure bihinCad(ESZFile.ESCadBlock param)
        {
            return bihinCad(param, null);
        }
        /// <summary>
        /// Walks the block's gRe records in order and reads each record's fn to decide which table
        /// idx points into. fn 1 builds a line from gLn, fn 5 a polyline from gPl and gPl2, and fn
        /// 2 a text from gTx; any other fn is skipped. Lines and polylines are collected into a
        /// CadFigureFixpen. A text record ends the walk early and makes the method return null,
        /// which callers treat as "no figure".
        /// </summary>
        private CadFigure bihinCad(ESZFile.ESCadBlock param, System.Windows.Point? loc)
        {
            CadFigure retFigure = new CadFigureFixpen();
            // Loop bound taken once from the record list. Every record index must be valid for the
            // table that its fn selects.
            int Len = param.gRe.Length;
            for (int i = 0; i < Len; i++)
            {
                // attr and user are read from the record here but do not change the elements built
                // below.
                int idx = param.gRe[i].idx;
                int attr = param.gRe[i].attr;
                int user = param.gRe[i].user;
                short fn = param.gRe[i].fn;
                switch (fn)
                {
                    case 1:
                        {
                            Color c = convColor(param.gLn[idx].col);
                            int ds = convDashStyle(param.gLn[idx].st);
                            // Pen widths are normalised and then multiplied by 10 when passed on.
                            // For example, a stored width of 0 becomes 1 and then 10, and a stored
                            // width of 3 becomes 30.
                            double w = convPenSize(param.gLn[idx].w);
                            Point sp = new Point(param.gLn[idx].sp.x, param.gLn[idx].sp.y);
                            Point ep = new Point(param.gLn[idx].ep.x, param.gLn[idx].ep.y);
                            retFigure.Add(newLine(sp, ep, c, ds, w * 10));
                            break;
                        }
                    case 5:
                        {
                            // Bit value 2 of Flags marks the polyline as closed. newPoly uses this
                            // only as the fill flag, because it loops the geometry in every case.
                            bool isClose = (param.gPl[idx].Flags & 2) != 0;
                            // pn gives both the array size and the number of vertices copied from
                            // po, so po must hold at least pn entries.
                            Point[] points = new Point[param.gPl[idx].pn];
                            for (int j = 0; j < param.gPl[idx].pn; j++)
                            {
                                points[j] = new Point(param.gPl[idx].po[j].x, param.gPl[idx].po[j].y);
                            }
                            Color strokeColor = convColor(param.gPl[idx].col);
                            Color fillColor = convColor(param.gPl[idx].fcol);
                            // The dash style comes from the parallel gPl2 table at the same idx,
                            // not from gPl.
                            int ds = convDashStyle(param.gPl2[idx].Lst);
                            double w = convPenSize(param.gPl[idx].w);
                            retFigure.Add(newPoly(points, strokeColor, fillColor, isClose, ds, w * 10));
                            break;
                        }
                    case 2:
                        {
                            // The text is built with the block's gFName font-name table, so the
                            // text record's fname must index into that table.
                            CadText newCad = (CadText)newText(param.gTx[idx], param.gFName);
                            // When a location is given, it replaces the position stored in the
                            // text record. For example, case 5 in convData passes the placement
                            // point of the bihin block.
                            if (loc != null) newCad.Location = loc.Value;
                            // Text goes straight into cad as its own element instead of into
                            // retFigure. Returning null here also drops any lines or polylines
                            // collected so far and leaves later records unvisited.
                            cad.Add(newCad);
                            return null;
                        }
                    default:
                        {
                            // Unknown record kinds are ignored, and the loop moves on to the next
                            // record.
                            continue;
                        }
                }
            }
            return retFigure;
        }

        /// <summary>
        /// Builds a two-point CadLine. ds is an editor dash index, as returned by convDashStyle,
        /// and w is used directly as PenSize.
        /// </summary>
        public CadElement newLine(Point sp, Point ep, Color color, int ds, double w)
        {
            CadGeometry geo = new CadGeometry();
            GeomPoint startPoint = new GeomPoint { Point = sp };
            GeomPoint endPoint = new GeomPoint { Point = ep };
            geo.Add(startPoint);
            geo.Add(endPoint);
            // The nested attr initializer sets properties on the attr object the CadLine already
            // has; it does not assign a new attr object.
            CadElement result = new CadLine
            {
                geo = geo,
                attr =
                {
                    color = color,
                    selectedPenDash = ds,
                    PenSize = w
                }
            };

            return result;
        }

        /// <summary>
        /// Builds a CadLine whose geometry holds every point in order and is always looped, so the
        /// last point connects back to the first. isClose only decides whether the outline is
        /// filled with fillColor.
        /// </summary>
        public CadElement newPoly(Point[] points, Color color, Color fillColor, bool isClose, int ds, double w)
        {
            CadGeometry geo = new CadGeometry();
            foreach (Point point in points)
            {
                GeomPoint geomPoint = new GeomPoint();
                geomPoint.Point = point;
                geo.Add(geomPoint);
            }
            // Looping is set whatever isClose says, so even an open polyline from the file is
            // drawn with a closing segment.
            geo.loop = true;
            CadElement result = new CadLine
            {
                geo = geo,
                attr =
                {
                    color = color,
                    fillColor = fillColor,
                    isFill = isClose,
                    selectedPenDash = ds,
                    PenSize = w
                }
            };
            return result;
        }
        /// <summary>
        /// Converts one text record into a CadText. It fills both the plain properties and a
        /// serialized rich-text copy, and takes label colour, fringing and framing from the user
        /// settings. trec.fname must index into fnames. A leading '@' on the font name marks
        /// vertical text and is stripped from the stored name.
        /// </summary>
        public CadElement newText(ESZFile.TextRec trec, string[] fnames)
        {
            CadText retCad = new CadText();
            retCad.drawLayer = CadFigure.Layer.Figure;
            // Selection uses the same layer as drawing, so the text is picked on the Figure layer
            // where it is drawn.
            retCad.selectLayer = retCad.drawLayer;
            retCad.tag = "string";
            // Stored sizes are in file units and are scaled by FONT_SCALE for the element. The
            // paragraphs below divide the scale back out.
            retCad.fontSize = trec.fsize * Constants.CommonConst.FONT_SCALE;
            // TrimStart removes every leading '@', not just one, so "@@F" becomes "F".
            retCad.fontName = fnames[trec.fname].TrimStart('@');
            retCad.Location = new Point(trec.sp.x, trec.sp.y);
            retCad.Text = trec.tx;
            // Align 10 means centre, 9 means right, and every other value, including 0, means
            // left.
            if (trec.Align == 10)
            {
                retCad.TextAlignment = System.Windows.TextAlignment.Center;
            } else if (trec.Align == 9)
            {
                retCad.TextAlignment = System.Windows.TextAlignment.Right;
            } else
            {
                retCad.TextAlignment = System.Windows.TextAlignment.Left;
            }
            CadFont cadFont = new CadFont();
            cadFont.Name = fnames[trec.fname].TrimStart('@');
            cadFont.Style = System.Windows.FontStyles.Normal;
            cadFont.Weight = System.Windows.FontWeights.Normal;
            cadFont.Size = trec.fsize * Constants.CommonConst.FONT_SCALE;
            cadFont.Color = System.Windows.Media.Colors.Black;
            cadFont.IsFringing = true;
            // The vertical flag is taken from the untrimmed name, because the trimmed name has
            // already lost its '@'.
            cadFont.IsTate = fnames[trec.fname].StartsWith("@");
            var document = new System.Windows.Documents.FlowDocument();
            // Splits only on CRLF, so a lone LF stays inside a paragraph. StringSplitOptions.None
            // keeps empty lines, so "a\r\n\r\nb" gives three paragraphs, with an empty one in the
            // middle.
            var strArray = retCad.Text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (var item in strArray)
            {
                var paragraph = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(item));
                // Dividing by FONT_SCALE undoes the scaling applied to cadFont.Size, so each
                // paragraph's FontSize equals trec.fsize.
                paragraph.FontSize = cadFont.Size / Constants.CommonConst.FONT_SCALE;
                paragraph.FontFamily = new System.Windows.Media.FontFamily(cadFont.Name);
                retCad.fontName = cadFont.Name;
                paragraph.FontWeight = cadFont.Weight;
                paragraph.Foreground = new System.Windows.Media.SolidColorBrush(cadFont.Color);
                paragraph.FontStyle = cadFont.Style;
                // Document alignment is set on every pass, but it is the same value each time, so
                // the result does not depend on the number of lines.
                document.TextAlignment = retCad.TextAlignment;
                document.Blocks.Add(paragraph);
            }
            if (fnames[trec.fname].StartsWith("@"))
            {
                retCad.isTate = true;
            }
            // XamlWriter serializes the FlowDocument to a XAML string, which is what RichText
            // stores.
            retCad.RichText = System.Windows.Markup.XamlWriter.Save(document);
            
            // Label colour, fringing and framing come from the current user settings at conversion
            // time, not from the file. A value of 1 switches each flag on.
            Setting set = SettingsStorage.Instance.UserSetting;
            retCad.LabelColor = CommonUtils.GetColor(set.String_label_color);
            retCad.isFringing = set.String_label == 1;
            retCad.isFraming = set.String_label_frame == 1;
            retCad.cadFont = cadFont;
            return retCad;
        }

        /// <summary>
        /// Converts the single record gDraws[dp] and adds at most one element to cad. The one
        /// exception is a type-3 tategu record, which may only be stored until its partner arrives.
        /// A break out of the outer switch ends the method without adding anything, the same as a
        /// return. The kai argument is not read in this method.
        /// </summary>
        void convData(int dp, int kai)
        {
            // Masking with 95 clears bit values 32 and 128 before dispatch. For example, drawType
            // 56 (32+16+8) gives 24 and is converted as a line record.
            int pt = gDraws[dp].drawType & 95;
            switch (pt)
            {
                case 24:
                    {
                        int zidx = gDraws[dp].infoIndex;
                        CadLine retCadZ = new CadLine();
                        retCadZ.drawLayer = CadFigure.Layer.Figure;
                        retCadZ.selectLayer = retCadZ.drawLayer;
                        CadGeometry zGeom = new CadGeometry();
                        retCadZ.geo = zGeom;
                        // An infoIndex of -1 means the line has no style record. It is then drawn
                        // black, with pen size 1 and dash index 0.
                        if (zidx != -1)
                        {
                            retCadZ.attr.color = convColor(gZLineRec[zidx].col);
                            retCadZ.attr.PenSize = convPenSize(gZLineRec[zidx].w);
                            retCadZ.attr.selectedPenDash = convDashStyle(gZLineRec[zidx].sty);
                        }
                        else
                        {
                            retCadZ.attr.color = System.Windows.Media.Colors.Black;
                            retCadZ.attr.PenSize = convPenSize(1);
                            retCadZ.attr.selectedPenDash = convDashStyle(0);
                        }

                        for (int i = 0; i < gDraws[dp].pointCount; i++)
                        {
                            GeomPoint point = new GeomPoint();
                            point.Point = new System.Windows.Point(gDraws[dp].point[i].x, gDraws[dp].point[i].y);
                            zGeom.Add(point);
                        }

                        // Bit value 1 of drawSub closes the line back to its first point.
                        zGeom.loop = (gDraws[dp].drawSub & 1) != 0;

                        // sm and em stay 0 unless zidx is a valid index into gZLineRec. Lines
                        // without a style record therefore get no end markers.
                        int sm = 0, em = 0;
                        if (zidx >= 0 && zidx < gZLineRec.Length)
                        {
                            sm = gZLineRec[zidx].sm;
                            em = gZLineRec[zidx].em;
                        }

                        // The start marker is 1 for Circle, 2 for Wide and 3 for Triangle. Any
                        // other value, including 0, gives None. The end marker below uses the same
                        // mapping.
                        switch (sm)
                        {
                            default:
                                {
                                    retCadZ.attr.startStyle = IxbeZo.Views.Info.LineType.None;
                                    break;
                                }
                            case 1:
                                {
                                    retCadZ.attr.startStyle = IxbeZo.Views.Info.LineType.Circle;
                                    break;
                                }
                            case 2:
                                {
                                    retCadZ.attr.startStyle = IxbeZo.Views.Info.LineType.Wide;
                                    break;
                                }
                            case 3:
                                {
                                    retCadZ.attr.startStyle = IxbeZo.Views.Info.LineType.Triangle;
                                    break;
                                }
                        }
                        switch (em)
                        {
                            default:
                                {
                                    retCadZ.attr.endStyle = IxbeZo.Views.Info.LineType.None;
                                    break;
                                }
                            case 1:
                                {
                                    retCadZ.attr.endStyle = IxbeZo.Views.Info.LineType.Circle;
                                    break;
                                }
                            case 2:
                                {
                                    retCadZ.attr.endStyle = IxbeZo.Views.Info.LineType.Wide;
                                    break;
                                }
                            case 3:
                                {
                                    retCadZ.attr.endStyle = IxbeZo.Views.Info.LineType.Triangle;
                                    break;
                                }
                        }
                        cad.Add(retCadZ);
                        return;
                    }
                case 20:
                    {
                        CadBihin retCad = new CadBihin();
                        // The record at infoIndex describes the 3D bihin. A patNo of -2 marks one
                        // whose layer was not found, and no element is built for it.
                        ESZFile.Bihin3DRec p3d = gBihin3DRec[gDraws[dp].infoIndex];
                        if (p3d.patNo == -2) break;
                        string path = p3d.FileName;
                        // Takes the second piece after splitting on both '\\' and '.'. For
                        // example, "dir\\name.ext" gives "name". The file name must contain at
                        // least one of those separators, or the index is out of range.
                        retCad.name = p3d.FileName.Split('\\', '.')[1];
                        retCad.relativePath = path;
                        // The block's layer is looked up by the key ":x" followed by the full
                        // path. A negative result means there is no such layer.
                        short zaIdx = FindLayer(":x" + path);
                        if (zaIdx < 0)
                        {
                            // Sets patNo to -2, the value that the check above tests, and converts
                            // nothing.
                            p3d.patNo = -2;
                            return;
                        }
                        int x1 = gDraws[dp].point[0].x;
                        int y1 = gDraws[dp].point[0].y;
                        // x2 and y2 form the direction vector from point[0] to point[1]. Its angle
                        // becomes the element's rotation.
                        int x2 = gDraws[dp].point[1].x - gDraws[dp].point[0].x;
                        int y2 = gDraws[dp].point[1].y - gDraws[dp].point[0].y;
                        double len = Math.Sqrt(x2 * x2 + y2 * y2);
                        // The points are integers, so this only rejects two coincident points.
                        // Those give no usable direction, and the record is skipped.
                        if (len < 0.001) break;
                        // A positive wh value is the size. Otherwise the size is the extent
                        // between minp and maxp. For example, wh.x 0, minp.x 100 and maxp.x 700
                        // give a width of 600.
                        int w = (p3d.wh.x > 0) ? p3d.wh.x : p3d.maxp.x - p3d.minp.x;
                        int h = (p3d.wh.y > 0) ? p3d.wh.y : p3d.maxp.y - p3d.minp.y;
                        double nx = (double)x2 / len;
                        double ny = (double)y2 / len;
                        ESZFile.ESCadBlock bl = gCad.clone();
                        // Points the block's gRe at this layer's record list, so bihinCad walks
                        // only that layer's records.
                        bl.gRe = bl.gLayer[zaIdx].r;
                        retCad.figure = bihinCad(bl);
                        // bihinCad returns null when the layer begins with, or reaches, a text
                        // record. In that case no CadBihin is added, although the text itself was
                        // already added to cad.
                        if (retCad.figure == null) break;
                        // point[0] is used as the left-top anchor. The element is rotated about it
                        // by the angle computed next.
                        retCad.posType = CadElement.PosType.left_top;
                        retCad.location = new System.Windows.Point(x1, y1);
                        // For example, a direction of (0, 10) gives Atan2(1, 0) = π/2.
                        retCad.angle = Math.Atan2(ny, nx);
                        retCad.Width = w;
                        retCad.Height = h;
                        retCad.group = CadBihin.bihinGroup.gaikou;
                        cad.Add(retCad);
                        return;
                    }
                case 26:
                    {
                        // The three record points are copied in order into pos[0] to pos[2], and
                        // makeCadElement builds the dimension's own elements from them.
                        CadDimension dimen = new CadDimension();
                        dimen.pos[0] = new System.Windows.Point(gDraws[dp].point[0].x, gDraws[dp].point[0].y);
                        dimen.pos[1] = new System.Windows.Point(gDraws[dp].point[1].x, gDraws[dp].point[1].y);
                        dimen.pos[2] = new System.Windows.Point(gDraws[dp].point[2].x, gDraws[dp].point[2].y);
                        dimen.makeCadElement();
                        cad.Add(dimen);
                        return;
                    }
                case 1:
                    {
                        // Builds a CadRoom from the record. Its contents are a floor CadDraws
                        // holding the outline, floor fill, hatch, optional image or tatami pattern
                        // and wall attributes, plus a name label whose font may be encoded in the
                        // room name. Rooms whose Flag low nibble is 6 are inserted at the front of
                        // cad; all other rooms are appended.
                        CadRoom retCad = new CadRoom();
                        // Bit 128 of drawSub selects a material wall. Within that, low nibble 6
                        // means handrail and 7 means dashed. Without bit 128 the wall is a body
                        // wall, the editor's ordinary wall.
                        retCad.kabeType = (gDraws[dp].drawSub & 128) != 0 ? IxbeZo.Views.Info.KabeType.Zairyou : IxbeZo.Views.Info.KabeType.Kabe;
                        if (retCad.kabeType == IxbeZo.Views.Info.KabeType.Zairyou)
                        {
                            if ((gDraws[dp].drawSub & 0xF) == 6)
                            {
                                retCad.kabeType = IxbeZo.Views.Info.KabeType.Tesuri;
                            }
                            else if ((gDraws[dp].drawSub & 0xF) == 7)
                            {
                                retCad.kabeType = IxbeZo.Views.Info.KabeType.Dash;
                            }
                        }

                        int ridx = gDraws[dp].infoIndex;
                        // The room keeps the module stored in its own record, independent of the
                        // document module set in convCad.
                        retCad.module = gRoomRec[ridx].module;
                        CadGeometry geo = new CadGeometry();
                        // The room outline is always closed, whatever drawSub holds.
                        geo.loop = true;
                        for (int i = 0; i < gDraws[dp].pointCount; i++)
                        {
                            GeomPoint point = new GeomPoint();
                            point.Point = new System.Windows.Point(gDraws[dp].point[i].x, gDraws[dp].point[i].y);
                            geo.Add(point);
                        }
                        CadDraws retCf = new CadDraws();

                        retCf.tag = "floor";
                        retCf.geo = geo;
                        CadDrawAttr yukaAttr = new CadDrawAttr();
                        // The floor colour is converted from the record. Opacity and gradient
                        // style are the new CadRoom's own values, since nothing from the file has
                        // set them yet.
                        CadRoom.setYuka(yukaAttr, convColor(gRoomRec[ridx].col), retCad.Opacity, retCad.FloorGradStyle);
                        IxbeZo.Views.Info.HatchingStyleType hStyle = IxbeZo.Views.Info.HatchingStyleType.None;
                        // The low three bits of style choose the hatch direction: 0 to 5 map to
                        // the six patterns, and 6 or 7 mean none.
                        int s = gRoomRec[ridx].style & 7;
                        switch (s)
                        {
                            case 0:
                                hStyle = IxbeZo.Views.Info.HatchingStyleType.Horizontal;
                                break;
                            case 1:
                                hStyle = IxbeZo.Views.Info.HatchingStyleType.Vertical;
                                break;
                            case 2:
                                hStyle = IxbeZo.Views.Info.HatchingStyleType.FDiagonal;
                                break;
                            case 3:
                                hStyle = IxbeZo.Views.Info.HatchingStyleType.BDiagonal;
                                break;
                            case 4:
                                hStyle = IxbeZo.Views.Info.HatchingStyleType.Cross;
                                break;
                            case 5:
                                hStyle = IxbeZo.Views.Info.HatchingStyleType.Diagcross;
                                break;
                            case 6:
                            default:
                                hStyle = IxbeZo.Views.Info.HatchingStyleType.None;
                                break;
                        }
                        // Bits 3 and 4 of style are passed as the second hatch value. For example,
                        // style 13 gives hatch Diagcross (13 & 7 = 5) and value 1 ((13 / 8) & 3).
                        CadRoom.setHatch(yukaAttr, hStyle, (gRoomRec[ridx].style / 8) & 0x3);
                        // -1 means no floor image. Any other value must index into gMaps.
                        if (gRoomRec[ridx].yukamap != -1)
                        {
                            CadRoom.setImage(yukaAttr, gMaps[gRoomRec[ridx].yukamap]);
                        }
                        // A Flag low nibble of 11 adds the tatami pattern on top of the colour and
                        // hatch already set.
                        if ((gRoomRec[ridx].Flag & 15) == 11)
                        {
                            CadRoom.setTatami(yukaAttr);
                        }

                        retCf.setAttr(CadFigure.Layer.Floor, yukaAttr);

                        // Wall attributes depend on kabeType, so it has to be worked out before
                        // this call.
                        CadRoom.MakeWallAttr(retCf, retCad.kabeType);

                        retCad.Items.Add(retCf);
                        // The name label is an item of the room. It is marked as a part and moved
                        // to NamePos from the record.
                        var name = retCad.getName();
                        name.drawLayer = CadFigure.Layer.Figure;
                        name.selectLayer = name.drawLayer;
                        name.isPart = true;
                        name.Location = new System.Windows.Point(gRoomRec[ridx].NamePos.x, gRoomRec[ridx].NamePos.y);
                        // A name containing '\x0001' carries its font after that separator as
                        // "name,size", with an optional leading '@' for vertical text. For
                        // example, "A\x0001@F,12" gives BaseName "A", a vertical font "F" and a
                        // size of 12 × FONT_SCALE.
                        var strArray = gRoomRec[ridx].name.Split('\x0001');
                        CadFont font = new CadFont();
                        if (strArray.Length > 1)
                        {
                            retCad.BaseName = strArray[0];
                            var array = strArray[1].Split(',');
                            // double.Parse uses the current culture and throws when the size field
                            // is missing or not a number.
                            font.Size = double.Parse(array[1]) * Constants.CommonConst.FONT_SCALE;
                            string name2 = array[0];
                            if (name2.StartsWith("@"))
                            {
                                font.IsTate = true;
                                // Only one leading '@' is removed here, unlike the TrimStart in
                                // newText.
                                name2 = name2.Substring(1, name2.Length - 1);
                            }
                            font.Name = name2;
                            font.IsFringing = true;
                        }
                        else
                        {
                            // Without the separator, the whole string is the name, drawn in a
                            // fixed default font at size 300. Size 300 is already scaled, so the
                            // paragraph gets 300 / FONT_SCALE.
                            retCad.BaseName = gRoomRec[ridx].name;
                            font.Name = "ＭＳ Ｐゴシック";
                            font.Style = System.Windows.FontStyles.Normal;
                            font.Weight = System.Windows.FontWeights.Normal;
                            font.Size = 300;
                            font.Color = System.Windows.Media.Colors.Black;
                            font.IsFringing = true;
                        }
                        // The label's rich text is a single centred paragraph holding only
                        // BaseName, in the chosen font.
                        var document = new System.Windows.Documents.FlowDocument();
                        var paragraph = new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(retCad.BaseName));
                        paragraph.FontSize = font.Size / Constants.CommonConst.FONT_SCALE;
                        paragraph.FontFamily = new System.Windows.Media.FontFamily(font.Name);
                        name.fontName = font.Name;
                        paragraph.FontWeight = font.Weight;
                        paragraph.Foreground = new System.Windows.Media.SolidColorBrush(font.Color);
                        paragraph.FontStyle = font.Style;
                        document.TextAlignment = TextAlignment.Center;
                        document.Blocks.Add(paragraph);
                        name.RichText = System.Windows.Markup.XamlWriter.Save(document);

                        // Like newText, the label colour, fringing and framing come from the user
                        // settings, but here from the room-label entries.
                        Setting set = SettingsStorage.Instance.UserSetting;
                        name.LabelColor = CommonUtils.GetColor(set.Room_label_color);
                        name.isFringing = set.Room_label == 1;
                        name.isFraming = set.Room_label_frame == 1;
                        name.cadFont = font;

                        // jyouDisp 3 hides the name and selects the Big display form. Every other
                        // value shows the name in Normal form.
                        retCad.VisibleName = gRoomRec[ridx].jyouDisp != 3;
                        retCad.displayForm = gRoomRec[ridx].jyouDisp == 3 ? IxbeZo.Views.Info.HeyaNameType.Big : IxbeZo.Views.Info.HeyaNameType.Normal;

                        // Inserting at index 0 places these rooms before every element already in
                        // cad, including earlier rooms.
                        if ((gRoomRec[ridx].Flag & 15) == 6)
                        {
                            cad.Insert(0, retCad);
                        }
                        else
                        {
                            cad.Add(retCad);
                        }

                        // Called after the room is in cad and fully configured, so that the room
                        // refreshes from its final state.
                        retCad.modified();

                        return;
                    }
                case 2:
                    {
                        // maisu and type of the tategu record select the element's name and
                        // tateguId, through setTategElement for every type except 3.
                        int tidx = gDraws[dp].infoIndex;
                        int tmai = gTateguRec[tidx].maisu;
                        int ttype = gTateguRec[tidx].type;
                        // Type 3 records are handled in pairs. The first is stored, and the second
                        // is matched to it at a shared endpoint to form one three-point element.
                        if (ttype == 3)
                        {
                            if (isCorner)
                            {
                                // The flag is cleared before the endpoint match, so a pair that
                                // fails the match below is still used up and nothing is added.
                                isCorner = false;
                                points[2] = new System.Windows.Point(gDraws[dp].point[0].x, gDraws[dp].point[0].y);
                                points[3] = new System.Windows.Point(gDraws[dp].point[1].x, gDraws[dp].point[1].y);
                                int dc = gDraws[dp1].drawSub;
                                int i1 = 0, i2 = 0, i3 = 0;

                                // Finds which endpoints the two records share, using
                                // CadCom.almostEqu. The three points are ordered as far end of the
                                // first, shared corner, far end of the second. When the first
                                // record's own start is the shared point, its order is reversed
                                // and dc moves by 2 modulo 4. For example, dc 1 becomes 3, and dc
                                // 3 becomes (3 + 2) & 3 = 1.
                                if (CadCom.almostEqu(points[0], points[2]))
                                {
                                    i1 = 1;
                                    i2 = 0;
                                    i3 = 3;
                                    dc = (dc + 2) & 3;
                                }
                                else if (CadCom.almostEqu(points[1], points[2]))
                                {
                                    i1 = 0;
                                    i2 = 1;
                                    i3 = 3;
                                }
                                else if (CadCom.almostEqu(points[0], points[3]))
                                {
                                    i1 = 1;
                                    i2 = 0;
                                    i3 = 2;
                                    dc = (dc + 2) & 3;
                                }
                                else if (CadCom.almostEqu(points[1], points[3]))
                                {
                                    i1 = 0;
                                    i2 = 1;
                                    i3 = 2;
                                }
                                else
                                {
                                    // No shared endpoint means no element. This break leaves
                                    // convData.
                                    break;
                                }

                                CadGeometry geo = new CadGeometry();
                                geo.Add(new GeomPoint { Point = points[i1] });
                                geo.Add(new GeomPoint { Point = points[i2] });
                                geo.Add(new GeomPoint { Point = points[i3] });

                                CadTategu tate = new CadTategu();

                                tate.isFrame = true;
                                tate.Geo = geo;
                                // The direction value comes from the first record's drawSub,
                                // adjusted above when that record was reversed.
                                tate.dc = dc;
                                tate.tateguId = 21;
                                tate.name = "コーナー出窓";
                                cad.Add(tate);
                                return;
                            }
                            // First record of a pair: it is remembered here and produces no
                            // element until the next type-3 record.
                            dp1 = dp;
                            isCorner = true;
                            points[0] = new System.Windows.Point(gDraws[dp].point[0].x, gDraws[dp].point[0].y);
                            points[1] = new System.Windows.Point(gDraws[dp].point[1].x, gDraws[dp].point[1].y);
                            return; // コーナー出窓の情報を貯める
                        }
                        else
                        {
                            CadGeometry geo = new CadGeometry();
                            geo.Add(new GeomPoint { Point = new System.Windows.Point(gDraws[dp].point[0].x, gDraws[dp].point[0].y) });
                            geo.Add(new GeomPoint { Point = new System.Windows.Point(gDraws[dp].point[1].x, gDraws[dp].point[1].y) });

                            CadTategu tate = new CadTategu();
                            tate.isFrame = true;
                            tate.Geo = geo;
                            // For single tategu records, drawSub is stored directly as the
                            // direction value.
                            tate.dc = gDraws[dp].drawSub;

                            // When setTategElement has no mapping for the type and count, the
                            // method returns false and nothing is added.
                            if (!setTategElement(tate, ttype, tmai)) break;
                            cad.Add(tate);
                            return;
                        }
                    }
                case 3:
                    {
                        // The kabe segment runs from point[0] to point[1]. How it is drawn depends
                        // on the kabe record's type.
                        CadGeometry geo = new CadGeometry();
                        geo.Add(new GeomPoint { Point = new System.Windows.Point(gDraws[dp].point[0].x, gDraws[dp].point[0].y) });
                        geo.Add(new GeomPoint { Point = new System.Windows.Point(gDraws[dp].point[1].x, gDraws[dp].point[1].y) });

                        switch (gKabeRec[gDraws[dp].infoIndex].type)
                        {
                            default:
                                {
                                    return;
                                }
                            case 0:
                                {
                                    // A type-0 kabe with height 0 is drawn as two strokes on the
                                    // same segment: black at full gKabeW on the Wall layer, and
                                    // white at gKabeW - CadDoc.whiteOffset on Wall_White. The
                                    // narrower white stroke leaves a black edge on each side.
                                    if (gKabeRec[gDraws[dp].infoIndex].height == 0)
                                    {
                                        CadDraws kabe = new CadDraws();
                                        kabe.geo = geo;
                                        CadDrawAttr attr = new CadDrawAttr();
                                        attr.PenSize = gKabeW;
                                        attr.isFill = false;
                                        attr.color = System.Windows.Media.Colors.Black;
                                        attr.startCap = System.Windows.Media.PenLineCap.Flat;
                                        attr.endCap = System.Windows.Media.PenLineCap.Flat;
                                        kabe.setAttr(CadFigure.Layer.Wall, attr);
                                        attr = new CadDrawAttr();
                                        attr.PenSize = gKabeW - CadDoc.whiteOffset;
                                        attr.color = System.Windows.Media.Colors.White;
                                        attr.fillColor = System.Windows.Media.Colors.White;
                                        attr.isFill = false;
                                        attr.startCap = System.Windows.Media.PenLineCap.Flat;
                                        attr.endCap = System.Windows.Media.PenLineCap.Flat;
                                        kabe.setAttr(CadFigure.Layer.Wall_White, attr);
                                        cad.Add(kabe);
                                    }
                                    else
                                    {
                                        // Type 0 with a non-zero height becomes a CadLine.makeKabe
                                        // line in grey 128. Type 2 uses grey 64 and type 4 black,
                                        // all at gKabeW.
                                        CadLine kabe = CadLine.makeKabe(geo);
                                        kabe.attr.color = System.Windows.Media.Color.FromRgb(128, 128, 128);
                                        kabe.attr.PenSize = gKabeW;
                                        cad.Add(kabe);
                                    }
                                    return;
                                }
                            case 2:
                                {
                                    CadLine kabe = CadLine.makeKabe(geo);
                                    kabe.attr.color = System.Windows.Media.Color.FromRgb(64, 64, 64);
                                    kabe.attr.PenSize = gKabeW;
                                    cad.Add(kabe);
                                    return;
                                }
                            case 4:
                                {
                                    CadLine kabe = CadLine.makeKabe(geo);
                                    kabe.attr.color = System.Windows.Media.Colors.Black;
                                    kabe.attr.PenSize = gKabeW;
                                    cad.Add(kabe);
                                    return;
                                }
                            case 1:
                                {
                                    CadLine kabe = CadLine.makeKabe(geo);
                                    // Type 1 uses a fixed pen size of 100 with a round end cap,
                                    // and keeps makeKabe's colour.
                                    kabe.attr.PenSize = 100;
                                    kabe.attr.endCap = System.Windows.Media.PenLineCap.Round;
                                    cad.Add(kabe);
                                    return;
                                }
                            case 3:
                                {
                                    // Type 3, and any type not listed, produces no element.
                                    break;
                                }
                        }

                        break;
                    }
                case 5:
                    {
                        CadBihin retCad = new CadBihin();
                        // drawSub selects the bihin block record. A negative index means none was
                        // found, and nothing is added.
                        short baIndex = GetBihinBlockIndex(gDraws[dp].drawSub);
                        if (baIndex < 0) break;
                        string bpath = gBihinBlockRec[baIndex].bpat;
                        // The element name is the file name without its extension. For example,
                        // "a\\b.ext" gives "b".
                        retCad.name = System.IO.Path.GetFileNameWithoutExtension(bpath);
                        short zaIdx = FindLayer(":b" + gBihinBlockRec[baIndex].Number);
                        // The block's layer is keyed by ":b" plus the record's Number. If that
                        // layer is missing, this block is skipped, and the element is still added
                        // below with no figure.
                        if (zaIdx != -1)
                        {
                            ESZFile.ESCadBlock bl = gCad.clone();
                            bl.gRe = bl.gLayer[zaIdx].r;
                            ESZFile.POINTAPI minp = new ESZFile.POINTAPI();
                            ESZFile.POINTAPI maxp = new ESZFile.POINTAPI();
                            // minp and maxp are initialised and then filled with the extents of
                            // the layer's records.
                            InitMinMax(minp, maxp);
                            getMinMax(bl, minp, maxp);
                            // Any text in the block is moved to point[0], the element's placement
                            // point.
                            retCad.figure = bihinCad(bl, new System.Windows.Point(gDraws[dp].point[0].x, gDraws[dp].point[0].y));
                            // A null figure, which comes from a text record, or an empty one means
                            // nothing is added for this record.
                            if (retCad.figure == null || retCad.figure.items.Count == 0) break;
                            // The low three bits of kijyun give the anchor position. The combined
                            // value left_center | left_bottom is replaced by center_center.
                            retCad.posType = (CadElement.PosType)((int)gBihinBlockRec[baIndex].kijyun & 7);
                            if (retCad.posType == (CadElement.PosType.left_center | CadElement.PosType.left_bottom))
                            {
                                retCad.posType = CadElement.PosType.center_center;
                            }
                            // A negative kijyun sets kabeoff.
                            retCad.kabeoff = gBihinBlockRec[baIndex].kijyun < 0;
                        }
                        // The group and the folder prefix for relativePath are chosen by which
                        // marker string bpath contains. The houi test comes first, so a path
                        // containing both markers is grouped as houi.
                        if (bpath.Contains("方位"))
                        {
                            retCad.relativePath = "シンボル\\" + bpath;
                            retCad.group = CadBihin.bihinGroup.houi;
                        }
                        else if (bpath.Contains("階段"))
                        {
                            retCad.relativePath = "備品\\" + bpath;
                            retCad.group = CadBihin.bihinGroup.kaidan;
                        }
                        else
                        {
                            retCad.relativePath = "備品\\" + bpath;
                            retCad.group = CadBihin.bihinGroup.bihin;
                        }

                        // Rotation is the angle of the vector from point[0] to point[1]. Normalize
                        // scales it to unit length before Atan2.
                        System.Windows.Vector vec = new System.Windows.Vector(gDraws[dp].point[1].x - gDraws[dp].point[0].x, gDraws[dp].point[1].y - gDraws[dp].point[0].y);
                        vec.Normalize();
                        retCad.location = new System.Windows.Point(gDraws[dp].point[0].x, gDraws[dp].point[0].y);
                        retCad.angle = Math.Atan2(vec.Y, vec.X);
                        // Width and height come from the gBihinRec record at infoIndex, not from
                        // the block's extents.
                        retCad.Width = gBihinRec[gDraws[dp].infoIndex].width;
                        retCad.Height = gBihinRec[gDraws[dp].infoIndex].height;
                        cad.Add(retCad);
                        return;
                    }
                case 17:
                    {
                        CadKaidan retCad = new CadKaidan();
                        // Width is haba1 from gKaidanRec. The cut data comes from gNKaidanRec at
                        // the same infoIndex.
                        retCad.Width = gKaidanRec[gDraws[dp].infoIndex].haba1;
                        // A cut is set only when cutlen is positive. A positive crd gives
                        // DiagonallyLeft, a negative crd gives DiagonallyRight, and 0 leaves Cut
                        // unchanged.
                        if (gNKaidanRec[gDraws[dp].infoIndex].cutlen > 0)
                        {
                            if (gNKaidanRec[gDraws[dp].infoIndex].crd > 0)
                            {
                                retCad.Cut = IxbeZo.Views.Info.KaidanCutType.DiagonallyLeft;
                            }
                            else if (gNKaidanRec[gDraws[dp].infoIndex].crd < 0)
                            {
                                retCad.Cut = IxbeZo.Views.Info.KaidanCutType.DiagonallyRight;
                            }
                        }
                        retCad.FillColor = Colors.Transparent;

                        CadGeometry geo = new CadGeometry();
                        retCad.geo = geo;
                        for (int i = 0, l = gDraws[dp].pointCount; i < l; i++)
                        {
                            GeomPoint point = new GeomPoint();
                            double x = gDraws[dp].point[i].x;
                            double y = gDraws[dp].point[i].y;
                            point.Point = new System.Windows.Point(x, y);
                            geo.Points.Add(point);
                        }

                        // With n points, DanArray has 2n - 1 entries. For example, 3 points give 5
                        // entries, so dan must hold at least that many values.
                        retCad.DanArray = new int[geo.Points.Count * 2 - 1];
                        for (int i = 0; i < retCad.DanArray.Length; i++)
                        {
                            // Negative step counts in the record are stored as their absolute
                            // values.
                            retCad.DanArray[i] = Math.Abs(gNKaidanRec[gDraws[dp].infoIndex].dan[i]);
                        }
                        retCad.IsOffsetedWidth = true;
                        retCad.IsWithVector = true;

                        cad.Add(retCad);
                        return;
                    }
                case 27:
                    {
                        CadGeometry geo = new CadGeometry();
                        geo.Add(new GeomPoint { Point = new System.Windows.Point(gDraws[dp].point[0].x, gDraws[dp].point[0].y) });
                        geo.Add(new GeomPoint { Point = new System.Windows.Point(gDraws[dp].point[1].x, gDraws[dp].point[1].y) });

                        CadDraws wall = new CadDraws();
                        wall.geo = geo;
                        CadDrawAttr attr = new CadDrawAttr();
                        // The wall width comes from drawSub itself, not from gKabeW. As for the
                        // type-0 kabe, a black Wall stroke sits under a narrower white Wall_White
                        // stroke.
                        attr.PenSize = gDraws[dp].drawSub;
                        attr.fillColor = System.Windows.Media.Colors.Black;
                        attr.isFill = false;
                        attr.color = System.Windows.Media.Colors.Black;
                        attr.startCap = System.Windows.Media.PenLineCap.Flat;
                        attr.endCap = System.Windows.Media.PenLineCap.Flat;
                        wall.setAttr(CadFigure.Layer.Wall, attr);
                        attr = new CadDrawAttr();
                        // The white inner stroke is whiteOffset narrower than the black one.
                        attr.PenSize = gDraws[dp].drawSub - CadDoc.whiteOffset;
                        attr.color = System.Windows.Media.Colors.White;
                        attr.fillColor = System.Windows.Media.Colors.White;
                        attr.isFill = false;
                        attr.startCap = System.Windows.Media.PenLineCap.Flat;
                        attr.endCap = System.Windows.Media.PenLineCap.Flat;
                        wall.setAttr(CadFigure.Layer.Wall_White, attr);
                        cad.Add(wall);
                        return;
                    }
                default:
                    {
                        return;
                    }
            }
        }

        /// <summary>
        /// Works in two steps. The first switch rewrites some type and mai pairs onto the codes
        /// that the second switch handles. The second switch sets ct.name and ct.tateguId and
        /// returns true, or returns false when the pair has no mapping. ct is changed in place.
        /// </summary>
        bool setTategElement(CadTategu ct, int type, int mai)
        {
            switch (type)
            {
                // Type 4 is rewritten to 8, so it gets the name set in case 8 and tateguId 39 +
                // mai - 1.
                case 4: type = 8; ct.isFrame = true; break;
                case 5:
                    {
                        // For type 5, mai 1 becomes type 6. mai 2 to 7 become type 7 with a
                        // renumbered mai. For example, type 5 with mai 3 becomes type 7 with mai
                        // 2, which gives tateguId 24. Any other mai stays type 5.
                        switch (mai)
                        {
                            case 1: type = 6; break;
                            case 2:
                            case 3:
                            case 4: type = 7; mai--; break;
                            case 5: type = 7; mai = 4; break;
                            case 6: type = 7; mai = 3; break;
                            case 7: type = 7; mai = 5; break;
                            default: break;
                        }
                        break;
                    }
                case 6:
                    {
                        // Type 6 with mai 2 is rewritten to 13, which gives tateguId 28. Type 6
                        // with any other mai gives tateguId 22.
                        if (mai == 2) { type = 13; mai = 2; }
                        break;
                    }
                case 12:
                    {
                        // Type 12 with mai 1 becomes type 0, which gives tateguId 1. Any other mai
                        // keeps type 12 and gives tateguId 64.
                        if (mai == 1) { type = 0; mai = 1; }
                        break;
                    }
                // Type 13 becomes 16, which matches no case below, so the method returns false.
                case 13: type = 16; break;
                default: break;
            }
            switch (type)
            {
                case 0:
                    {
                        string[] tateng = { "引き違い一枚", "引き違い二枚", "引き違い三枚", "引き違い四枚", "引き違い一枚", "引き違い二枚", "引き違い三枚", "引き違い四枚" };
                        // mai indexes the eight-entry name table, so it must be 1 to 8. tateguId
                        // equals mai, from 1 to 8.
                        ct.name = tateng[mai - 1];
                        ct.tateguId = mai;
                        ct.isFrame = true;
                        return true;
                    }
                case 1:
                    {
                        string[] tateng = { "引き違い一枚", "引き違い二枚", "引き違い三枚", "引き違い四枚", "引き違い一枚", "引き違い二枚", "引き違い三枚", "引き違い四枚" };
                        ct.name = tateng[mai - 1];
                        // The same name table as case 0, but with tateguId offset by 9. For
                        // example, mai 2 gives 11.
                        ct.tateguId = mai + 9;
                        ct.isFrame = true;
                        return true;
                    }
                case 2:
                    {
                        switch (mai)
                        {
                            // mai 1 to 7 map to tateguId 13 to 19. mai 4 gives 16, and mai 0 or
                            // above 7 returns false.
                            case 1: ct.name = "三角（出幅大）"; ct.tateguId = 13; return true;
                            case 5: ct.name = "三角（出幅小）"; ct.tateguId = 17; return true;
                            case 2: ct.name = "箱（出幅大）"; ct.tateguId = 14; return true;
                            case 6: ct.name = "箱（出幅小）"; ct.tateguId = 18; return true;
                            case 3: ct.name = "台形（出幅大）"; ct.tateguId = 15; return true;
                            case 7: ct.name = "台形（出幅小）"; ct.tateguId = 19; return true;
                            case 4: ct.name = "ボウ"; ct.tateguId = 16; return true;
                            default: return false;
                        }
                    }
                case 3:
                    {
                        ct.tateguId = 21;
                        return true;
                    }
                case 4:
                    {
                        ct.tateguId = 21;
                        return true;
                    }
                case 5:
                case 6:
                    {
                        ct.name = "片開き";
                        ct.tateguId = 22;
                        return true;
                    }
                case 7:
                    {
                        // After remapping, mai 1 to 5 give tateguId 23 to 26. mai 1 and 5 both
                        // give 23, and any other mai returns false.
                        switch (mai)
                        {
                            case 1: ct.name = "親子"; ct.tateguId = 23; return true;
                            case 2: ct.name = "両開き"; ct.tateguId = 24; return true;
                            case 3: ct.name = "親子袖つき"; ct.tateguId = 26; return true;
                            case 4: ct.name = "片開き＋フィックス"; ct.tateguId = 25; return true;
                            case 5: ct.name = "親子"; ct.tateguId = 23; return true;
                            default: return false;
                        }
                    }
                case 8:
                    {
                        ct.name = "片引き戸";
                        // tateguId counts up from 39. For example, mai 1 gives 39 and mai 3 gives
                        // 41.
                        ct.tateguId = 39 + mai - 1;
                        return true;
                    }
                case 9:
                    {
                        ct.name = "折れ戸";
                        // tateguId counts up from 47 in the same way as case 8.
                        ct.tateguId = 47 + mai - 1;
                        return true;
                    }
                case 10: // シャッター
                    {
                        ct.name = "シャッター";
                        ct.tateguId = 63;
                        return true;
                    }
                case 11: // 下がり壁開口
                    {
                        // mai 1 to 8 give tateguId 31 to 38. Any unlisted mai falls to the
                        // default, which gives tateguId 32. changeWallType later picks these ids
                        // out.
                        switch (mai)
                        {
                            case 2:
                                ct.name = "くり貫き開口（上框）";
                                ct.tateguId = 33;
                                return true;
                            case 3:
                                ct.name = "下がり壁開口";
                                ct.tateguId = 34;
                                return true;
                            case 4:
                            case 8:
                                ct.name = "壁消去";
                                ct.tateguId = 31;
                                return true;
                            case 5:
                                ct.name = "完全開口（壁含）";
                                ct.tateguId = 36;
                                return true;
                            case 6:
                                ct.name = "くり貫き開口（壁含）";
                                ct.tateguId = 37;
                                return true;
                            case 7:
                                ct.name = "下がり壁開口（壁含）";
                                ct.tateguId = 38;
                                return true;
                            case 1:
                            default:
                                ct.name = "完全開口";
                                ct.tateguId = 32;
                                return true;
                        }
                    }
                case 12: // FIX窓
                    {
                        ct.name = "FIX窓";
                        ct.tateguId = 64;
                        return true;
                    }
                case 13:
                    {
                        if (mai == 2)
                        {
                            ct.name = "半開き";
                            ct.tateguId = 28;
                        }
                        else
                        {
                            ct.name = "FIX窓";
                            ct.tateguId = 64;
                        }
                        return true;
                    }
                case 14: // 上げ下げ窓
                    {
                        ct.name = "上げ下げ窓";
                        ct.tateguId = 65;
                        return true;
                    }
                case 15: // ジャロジー窓
                    {
                        ct.name = "ジャロジー窓";
                        ct.tateguId = 66;
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// Entry point. changeWallType runs only after convCad has finished every figure, so that
        /// each opening finds the rooms and walls of its own figure.
        /// </summary>
        public void getCadDoc(CadDoc cad)
        {
            this.cad = cad;
            convCad();
            foreach (var fig in cad.figures)
            {
                changeWallType(fig);
            }
        }

        /// <summary>
        /// Handles tategu whose tateguId is 31 to 38 in this figure. For each one, it finds the
        /// rooms and CadDraws with a segment containing either end of the opening, and marks the
        /// matching wall segments with a KabeDeleteType. Ids 31 and 35 also make those segments
        /// unstroked. The tategu is removed when a segment was marked. For ids 31 and 35 it is
        /// removed in every case.
        /// </summary>
        private void changeWallType(CadFigure fig)
        {
            // FindAll returns a separate list, so removing from fig.items inside the loop does not
            // change the list being iterated.
            var opens = fig.items.FindAll(x => x is CadTategu &&
                (((CadTategu)x).tateguId == 31 || ((CadTategu)x).tateguId == 32 || ((CadTategu)x).tateguId == 33 || ((CadTategu)x).tateguId == 34 ||
                ((CadTategu)x).tateguId == 35 || ((CadTategu)x).tateguId == 36 || ((CadTategu)x).tateguId == 37 || ((CadTategu)x).tateguId == 38));
            foreach (CadTategu open in opens)
            {
                System.Windows.Point[] pts = new System.Windows.Point[2];
                pts[0] = open.Geo.Points[0].Point;
                pts[1] = open.Geo.Points[1].Point;
                // Only the two endpoints of the opening are tested. A wall is included when either
                // endpoint lies on one of its segments.
                List<CadElement> walls = getTargetWalls(fig, new System.Windows.Point[2] { open.Geo.Points[0].Point, open.Geo.Points[1].Point });
                var type = IxbeZo.Views.Info.KabeDeleteType.None;
                var stroked = true;
                switch (open.tateguId)
                {
                    case 31:
                    case 35:
                        type = IxbeZo.Views.Info.KabeDeleteType.KabeDelete;
                        stroked = false;
                        break;
                    case 32:
                    case 36:
                        type = IxbeZo.Views.Info.KabeDeleteType.KanzenKaikou;
                        break;
                    case 33:
                    case 37:
                        type = IxbeZo.Views.Info.KabeDeleteType.KurinukiKaikou;
                        break;
                    case 34:
                    case 38:
                        type = IxbeZo.Views.Info.KabeDeleteType.SagariKaikou;
                        break;
                    default:
                        continue;
                }
                if (kabeDeleteProc(walls, pts, type, stroked))
                {
                    fig.items.Remove(open);
                }
                else
                {
                    // For ids 31 and 35 the tategu is removed even when no segment was marked.
                    if (open.tateguId == 31 || open.tateguId == 35)
                    {
                        fig.items.Remove(open);
                    }
                }
            }
        }

        /// <summary>
        /// Collects each CadRoom or CadDraws in fig that has a segment containing at least one of
        /// the given points, per CadCom.isOnlineSpan. Each item is added at most once. The closing
        /// segment from the last point back to the first is always tested, even for geometry that
        /// is not looped.
        /// </summary>
        private List<CadElement> getTargetWalls(CadFigure fig, params System.Windows.Point[] param)
        {
            List<CadElement> retList = new List<CadElement>();
            foreach (var item in fig.items)
            {
                CadGeometry geom = null;
                if (item is CadRoom)
                {
                    geom = ((CadRoom)item).getCadGeometry();
                    if (geom == null) continue;
                }
                else if (item is CadDraws)
                {
                    geom = ((ICadGeometry)item).getCadGeometry();
                    if (geom == null) continue;
                }
                else
                {
                    continue;
                }

                for (int i = 0; i < geom.Points.Count; i++)
                {
                    if (geom.Points[i] is GeomPoint)
                    {
                        var p0 = geom.Points[i].Point;
                        var p1 = geom.Points[(i + 1) % geom.Points.Count].Point;
                        // An item is added as soon as any point lies on this segment, and the
                        // break stops testing its other segments.
                        if (param.Where(x => CadCom.isOnlineSpan(x, p0, p1)).Count() > 0)
                        {
                            retList.Add(item);
                            break;
                        }
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// For each wall, applies MakePartialWallAttr with the delete type, then walks its
        /// segments. Where the opening span overlaps a segment, the overlap ends are inserted as
        /// new points, and each resulting segment that lies within the opening gets the type and
        /// stroke flag. Returns true when any segment in any wall was marked.
        /// </summary>
        private bool kabeDeleteProc(List<CadElement> walls, System.Windows.Point[] points, IxbeZo.Views.Info.KabeDeleteType type, bool isStroked)
        {
            bool retb = false;
            foreach (var wall in walls)
            {
                CadGeometry geom = null;
                if (wall is CadDraws)
                {
                    geom = ((ICadGeometry)wall).getCadGeometry();
                    CadDraws.MakePartialWallAttr((CadDraws)wall, type, System.Windows.Media.PenLineCap.Flat);
                }
                else if (wall is CadRoom)
                {
                    geom = ((CadRoom)wall).getCadGeometry();
                    CadDraws.MakePartialWallAttr(((CadRoom)wall).getKabe(), type, System.Windows.Media.PenLineCap.Flat);
                }

                if (geom != null)
                {
                    // A looped geometry has as many segments as points, an open one has one fewer.
                    // The count is re-read on each pass, because points may be inserted.
                    for (int i = 0; (geom.loop ? geom.Points.Count : geom.Points.Count - 1) > i; i++)
                    {
                        System.Windows.Point? newp0 = null;
                        System.Windows.Point? newp1 = null;
                        int shift = 0;
                        if (geom.Points[i] is GeomPoint)
                        {
                            var p0 = geom.Points[i].Point;
                            var p1 = geom.Points[(i + 1) % geom.Points.Count].Point;
                            // overlapRange gives the overlap between the opening span and this
                            // segment as newp0 and newp1.
                            if (CadCom.overlapRange(points[0], points[1], p0, p1, out newp0, out newp1))
                            {
                                // Both points are inserted at i + 1, newp1 first and then newp0,
                                // so the order becomes p0, newp0, newp1, p1. shift counts how many
                                // were inserted, from 0 to 2.
                                if (addPoint(geom, newp1.Value, i))
                                {
                                    shift++;
                                }
                                if (addPoint(geom, newp0.Value, i))
                                {
                                    shift++;
                                }
                            }
                            // With nothing inserted, the whole segment is marked only when both of
                            // its ends lie within the opening.
                            if (shift == 0 && isPointsInLine(points[0], points[1], p0, p1))
                            {
                                geom.Points[i].strokeType = type;
                                geom.Points[i].isStroked = isStroked;
                                retb = true;
                            }
                            else
                            {
                                // After insertion, the original segment has become shift + 1
                                // pieces. Each piece lying within the opening is marked. For
                                // example, with two points inserted, the middle piece from newp0
                                // to newp1 is marked.
                                for (int t = i; t <= i + shift; t++)
                                {
                                    if (isPointsInLine(points[0], points[1], geom, t))
                                    {
                                        geom.Points[t].strokeType = type;
                                        geom.Points[t].isStroked = isStroked;
                                        retb = true;
                                    }
                                }
                            }
                        }
                        // Skips past the inserted points, so the pieces just handled are not
                        // visited again.
                        i += shift;
                    }
                    // After all segments are processed, points that sit on a straight run between
                    // neighbours of the same stroke type are merged away.
                    removeExPoint(geom);
                }
            }

            return retb;
        }

        /// <summary>
        /// Removes point i when it lies on the line through its previous and next points, per
        /// CadCom.isOnline, and the previous point has the same strokeType. An open geometry starts
        /// at 1 and stops before its last point, so its end points are kept.
        /// </summary>
        private void removeExPoint(CadGeometry cg)
        {
            for (int i = cg.loop ? 0 : 1; (cg.loop ? cg.Points.Count : cg.Points.Count - 1) > i; i++)
            {
                if (cg.Points[i] is GeomPoint)
                {
                    if (CadCom.isOnline(cg.Points[(i + cg.Points.Count - 1) % cg.Points.Count].Point, cg.Points[i].Point, cg.Points[(i + 1) % cg.Points.Count].Point) &&
                        cg.Points[(i + cg.Points.Count - 1) % cg.Points.Count].strokeType == cg.Points[i].strokeType)
                    {
                        // After a removal, i is decremented so that the point that moved into slot
                        // i is tested on the next pass.
                        if (cg.Points.Remove(cg.Points[i])) i--;
                    }
                }
            }
        }

        /// <summary>
        /// True only when every given point lies on the span from sp to ep. With no points, it
        /// returns true.
        /// </summary>
        private bool isPointsInLine(System.Windows.Point sp, System.Windows.Point ep, params System.Windows.Point[] param)
        {
            foreach (var p in param)
            {
                if (!CadCom.isOnlineSpan(p, sp, ep))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when every segment of cg lies within the span, including the closing segment from
        /// the last point back to the first.
        /// </summary>
        private bool isPointsInLine(System.Windows.Point sp, System.Windows.Point ep, CadGeometry cg)
        {
            for (int i = 0; i < cg.Points.Count; i++)
            {
                if (!isPointsInLine(sp, ep, cg, i))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tests the single segment from point index to the next point, with the last index
        /// wrapping to 0.
        /// </summary>
        private bool isPointsInLine(System.Windows.Point sp, System.Windows.Point ep, CadGeometry cg, int index)
        {
            return isPointsInLine(sp, ep, cg.Points[index].Point, cg.Points[(index + 1) % cg.Points.Count].Point);
        }

        /// <summary>
        /// Inserts p after index only when no existing point has exactly the same coordinates and p
        /// lies on the segment from index to the next point. The new point copies that segment's
        /// strokeType, so both halves keep the original style. Returns whether a point was added.
        /// </summary>
        private bool addPoint(CadGeometry cg, System.Windows.Point p, int index)
        {
            int cnt = cg.Points.Count;
            if (cg.Points.Where(x => x.Point == p).FirstOrDefault() == null &&
                    CadCom.isOnlineSpan(p, cg.Points[index].Point, cg.Points[(index + 1) % cg.Points.Count].Point))
            {
                GeomPoint p0 = new GeomPoint();
                p0.Point = p;
                p0.strokeType = cg.Points[index].strokeType;
                cg.Points.Insert(index + 1, p0);
            }
            return !(cnt == cg.Points.Count);
        }

        /// <summary>
        /// Corner-pair buffer. Slots 0 and 1 hold the first type-3 tategu record's endpoints, and
        /// slots 2 and 3 the second record's.
        /// </summary>
        System.Windows.Point[] points = new System.Windows.Point[4];

        /// <summary>
        /// Figure names for kai 1 to 3, indexed by kai - 1. convCad reselects entry 0 after all
        /// levels are converted.
        /// </summary>
        static readonly string[] kaiName = new string[] { "1階", "2階", "3階" };
    }
}
