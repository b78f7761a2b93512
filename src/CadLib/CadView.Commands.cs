/*
 * Keeps the undo and redo history of figure edits and defines the command classes that fill it. A
 * command runs once through invoke, records enough state to reverse itself and, when it has
 * something to record, pushes itself onto the figure's command stack. Undo and redo pop a command
 * from one stack, replay it in the needed direction and push it onto the other stack, then clear
 * the selection and redraw. The general commands restore the figure's whole element list from
 * snapshots. The transform commands instead rewrite the fields of the same element objects from
 * serialized XML copies, and the wall-deletion commands split wall edges and mark the overlapping
 * parts.
 */
using IxbeZo.Views.Info;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;

namespace IxbeZo.CadLib
{
    public partial class CadView : UserControl
    {
        #region 元に戻す・やり直す
        /// <summary>
        /// 元に戻す。表示中の図面で最後に実行したコマンドを取り消して、やり直しの履歴に移す
        /// </summary>
        public void undo()
        {
            // Both stacks come from the current figure; without a document or figure the source
            // stack is null and moveCommand returns without doing anything.
            moveCommand(cad?.Figure?.commands, cad?.Figure?.undoneCommands, cmd => cmd.undo());
        }

        /// <summary>
        /// やり直す。最後に元に戻したコマンドをもう一度実行して、実行済みの履歴に戻す
        /// </summary>
        public void redo()
        {
            // Mirror of undo: the command comes off the undone stack, is replayed with redo and
            // goes back onto the executed stack.
            moveCommand(cad?.Figure?.undoneCommands, cad?.Figure?.commands, cmd => cmd.redo());
        }

        // 履歴の最後のコマンドを元に戻すかやり直して、もう一方の履歴に移す。
        // 戻した要素が選択に残らないよう選択を解除して、変更を知らせて描き直す
        private void moveCommand(Stack<ICadCommand> from, Stack<ICadCommand> to, Action<ICadCommand> action)
        {
            // Nothing is moved when there is no figure or the history is empty, so repeated undo
            // past the first command does nothing.
            if (from == null || from.Count == 0)
            {
                return;
            }
            // Pop, replay and push run in that order, so after a normal call the command sits on
            // exactly one stack; if the action throws, the command has already left the source
            // stack and is not pushed to the other.
            ICadCommand cmd = from.Pop();
            action(cmd);
            to.Push(cmd);
            CadFigure fig = cad.Figure;
            // Both the per-element flags and the figure's own selection are cleared, since the
            // replayed edit may have removed or replaced selected elements.
            fig.items.ForEach(x => x.isSelected = false);
            fig.deselect();
            // Listeners hear of the change before the view is redrawn.
            dataChanged?.Invoke();
            redraw();
        }
        #endregion

        #region コマンドの基底クラス
        /// <summary>
        /// 図面データ変更コマンドの共通の基底クラス。
        /// 既定の元に戻す・やり直すは、実行前と実行後の図面要素の並びを入れ替える
        /// </summary>
        public abstract class CadCommandElement : ICadCommand
        {
            // 対象の図面
            protected CadFigure fig;
            // 操作履歴に表示するメッセージ
            private string message;
            // 実行前と実行後の図面要素の並び
            private List<CadElement> beforeItems;
            /// <summary>
            /// Both snapshots stay null until invoke has taken them, which makes undo and redo
            /// leave the figure unchanged for a command that never ran.
            /// </summary>
            private List<CadElement> afterItems;

            protected CadCommandElement(string message, CadFigure fig)
            {
                this.message = message;
                this.fig = fig;
            }

            public string getMessage()
            {
                return message;
            }

            /// <summary>
            /// Runs the command for the first time; subclasses decide when snapshots are taken and
            /// whether the command is pushed onto the history.
            /// </summary>
            public abstract void invoke();

            public virtual void undo()
            {
                // The default undo puts back the list as it was before execution; additions,
                // deletions and reordering are reversed, but changes made inside elements that
                // stay in the list are not.
                setItems(beforeItems);
            }

            public virtual void redo()
            {
                setItems(afterItems);
            }

            // 実行前の図面要素の並びを覚える
            protected void saveBefore()
            {
                // A shallow copy: the element objects stay shared with the figure, and only their
                // order and membership are frozen.
                beforeItems = new List<CadElement>(fig.items);
            }

            // 実行後の図面要素の並びを覚えて、履歴に積む
            protected void saveAfter()
            {
                afterItems = new List<CadElement>(fig.items);
                // The command is pushed only after the after-snapshot exists, so any command of
                // this kind on the stack can be redone.
                fig.pushCommand(this);
            }

            // 図面要素の並びを覚えた並びにする(リストはそのまま使い続ける)
            private void setItems(List<CadElement> items)
            {
                // A snapshot that was never taken leaves the figure as it is.
                if (items == null)
                {
                    return;
                }
                // The list is cleared and refilled in place rather than replaced, so every holder
                // of a reference to fig.items keeps seeing the current elements.
                fig.items.Clear();
                fig.items.AddRange(items);
            }
        }

        /// <summary>
        /// 図面データ変更コマンド。invokeで実行して、元に戻せるよう履歴に積む
        /// </summary>
        public abstract class CadCommand : CadCommandElement
        {
            public CadCommand(string message, CadFigure fig) : base(message, fig)
            {
            }

            /// <summary>
            /// コマンドの処理
            /// </summary>
            public abstract void execCommand();

            public override void invoke()
            {
                // Snapshot, subclass work, then snapshot and push, so a subclass only has to
                // implement execCommand.
                saveBefore();
                execCommand();
                saveAfter();
            }
        }

        /// <summary>
        /// 実行できないことのあるコマンド。実行できたときだけ履歴に積む
        /// </summary>
        private abstract class CadCommandCancelable : CadCommandElement
        {
            /// <summary>
            /// 実行できたかどうか
            /// </summary>
            public bool IsExecuted { get; private set; }

            public CadCommandCancelable(string message, CadFigure fig) : base(message, fig)
            {
            }

            /// <summary>
            /// コマンドの処理。実行できなかったときはfalse
            /// </summary>
            public abstract bool execCommand();

            public override void invoke()
            {
                // The before snapshot is taken even when execution fails, but without saveAfter
                // the command gets no after state and never reaches the history.
                saveBefore();
                // IsExecuted stays readable afterwards so the caller can tell whether anything was
                // recorded.
                IsExecuted = execCommand();
                if (IsExecuted)
                {
                    saveAfter();
                }
            }
        }

        /// <summary>
        /// 要素の形を変えるコマンド。対象の要素の実行前と実行後の複製を覚えて、
        /// 元に戻す・やり直すでは要素そのものに写し戻す(要素は図面の中で同じもののまま)
        /// </summary>
        internal abstract class CadTransformCommand : CadCommand
        {
            // 対象の要素(nullのときは実行時の選択中の要素)
            protected List<CadElement> targets;
            // 要素のidごとの実行前と実行後の内容(図面ファイルに書くXML)
            protected Dictionary<Guid, dynamic> oldList;
            /// <summary>
            /// Keyed by element id, so a restore matches saved XML to the target with the same id;
            /// targets without an entry are left as they are.
            /// </summary>
            protected Dictionary<Guid, dynamic> newList;

            /// <summary>
            /// Created lazily by toXml and shared by all transform commands; restoreGeometry reads
            /// it too, after a snapshot has been serialized.
            /// </summary>
            private static XmlSerializer serializer;

            public CadTransformCommand(string message, CadFigure fig) : base(message, fig)
            {
            }

            /// <summary>
            /// 実行前の形(beginで先に覚えていればそれ)と実行後の形を覚えて、履歴に積む
            /// </summary>
            public override void invoke()
            {
                // Without explicit targets the command works on a copy of the current selection,
                // so later selection changes do not alter what undo touches.
                if (targets == null)
                {
                    targets = new List<CadElement>(fig.SelectItems);
                }
                // A before state already captured by a subclass is kept rather than replaced by
                // the current geometry.
                if (oldList == null)
                {
                    oldList = new Dictionary<Guid, dynamic>();
                    saveGeometry(targets, oldList);
                }
                execCommand();
                // The after state is always taken fresh, once execCommand has run.
                newList = new Dictionary<Guid, dynamic>();
                saveGeometry(targets, newList);
                // Pushed directly rather than through saveAfter, so the base class's list
                // snapshots stay null and only the geometry XML drives undo and redo.
                fig.pushCommand(this);
            }

            public override void undo()
            {
                // Undo writes the before XML back into the same element objects, so references to
                // those elements held elsewhere stay valid.
                restoreGeometry(oldList);
            }

            public override void redo()
            {
                restoreGeometry(newList);
            }

            /// <summary>
            /// 要素の内容(図面ファイルに書くXML)を、要素のidで覚える
            /// </summary>
            protected void saveGeometry(List<CadElement> list, Dictionary<Guid, dynamic> geometries)
            {
                foreach (CadElement ce in list)
                {
                    // An id already present is overwritten, so the latest call wins.
                    geometries[ce.id] = toXml(ce);
                }
            }

            /// <summary>
            /// まだ覚えていない要素だけ内容を覚える
            /// </summary>
            /// <returns>新しく覚えた要素</returns>
            protected List<CadElement> moreSaveGeometry(List<CadElement> list, Dictionary<Guid, dynamic> geometries)
            {
                // Elements already stored keep their first snapshot and only new ones are
                // serialized; with a stored and b new, only b is added and [b] is returned.
                List<CadElement> added = list.FindAll(x => !geometries.ContainsKey(x.id));
                saveGeometry(added, geometries);
                return added;
            }

            /// <summary>
            /// 実行前と実行後で形が変わったかどうか(図面ファイルに書く内容で比べる)
            /// </summary>
            protected bool isModified()
            {
                // A different count means some element was saved on one side only.
                if (oldList.Count != newList.Count)
                {
                    return true;
                }
                foreach (KeyValuePair<Guid, object> pair in newList)
                {
                    // A key missing from the before state, or any differing XML string, counts as
                    // a change; equal counts with all strings equal mean no change.
                    if (!oldList.TryGetValue(pair.Key, out dynamic old) || old as string != pair.Value as string)
                    {
                        return true;
                    }
                }
                return false;
            }

            private static string toXml(CadElement ce)
            {
                // Created on first use and reused afterwards, since constructing an XmlSerializer
                // is costly.
                if (serializer == null)
                {
                    serializer = new XmlSerializer(typeof(CadElement));
                }
                using (StringWriter sw = new StringWriter())
                {
                    // The serialized element, with whatever derived-type fields XmlSerializer
                    // writes, becomes one string that serves as the saved state.
                    serializer.Serialize(sw, ce);
                    return sw.ToString();
                }
            }

            // 対象の要素に、覚えた内容から作った要素を写す
            private void restoreGeometry(Dictionary<Guid, dynamic> geometries)
            {
                foreach (CadElement ce in targets)
                {
                    // Each target that has a saved entry is rebuilt from XML into a temporary
                    // element, whose fields are then copied onto the real one.
                    if (geometries.TryGetValue(ce.id, out dynamic saved))
                    {
                        copyFrom(ce, (CadElement)serializer.Deserialize(new StringReader(saved as string)));
                    }
                }
            }

            /// <summary>
            /// 覚えた内容から作った要素の、派生クラスのフィールドを要素に写す。
            /// グループの中の要素は、同じ並びなら中の要素そのものに写す(他のコマンドが覚えている要素のまま)。
            /// 共通の情報(id、選択、表示)と、要素に登録された通知先(デリゲート)は写さない
            /// </summary>
            private static void copyFrom(CadElement ce, CadElement src)
            {
                // Children are matched up only when the live group and the saved copy have the
                // same child types in the same order; otherwise the copied fields carry the
                // deserialized children.
                List<CadElement> items = (ce as CadGroup)?.Items;
                if (items != null && items.Select(x => x.GetType()).SequenceEqual(((CadGroup)src).Items.Select(x => x.GetType())))
                {
                    // Each child is updated in place, and the saved group is then given the live
                    // list, so the field copy below keeps the child objects that other commands
                    // refer to.
                    for (int i = 0; i < items.Count; i++)
                    {
                        copyFrom(items[i], ((CadGroup)src).Items[i]);
                    }
                    ((CadGroup)src).Items = items;
                }
                // Walks from the saved object's runtime type up to, but not including, CadElement;
                // for C deriving from B deriving from CadElement, C's fields are copied, then B's,
                // and the shared id, selection and visibility are never touched.
                for (Type t = src.GetType(); t != typeof(CadElement); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Delegate fields are skipped so handlers attached to the live element
                        // survive the restore.
                        if (!typeof(Delegate).IsAssignableFrom(f.FieldType))
                        {
                            f.SetValue(ce, f.GetValue(src));
                        }
                    }
                }
            }
        }
        #endregion

        #region 壁消去コマンド
        /// <summary>
        /// 壁消去(線指定)。指定した線に重なる壁の辺を切り分けて、壁消しの種類を付ける
        /// </summary>
        private class KabeDeleteCommand : CadTransformCommand
        {
            private Point sp;
            private Point ep;
            private KabeDeleteType type;
            private bool isStroked;

            public KabeDeleteCommand(string message, CadFigure fig, List<CadElement> walls, Point[] points, KabeDeleteType type, bool isStroked) : base(message, fig)
            {
                this.targets = walls;
                // 操作は点の配列を使い続けるので、実行する２点を写しておく
                this.sp = points[0];
                this.ep = points[1];
                this.type = type;
                this.isStroked = isStroked;
            }

            public override void execCommand()
            {
                // Every wall given at construction is processed on its own with the same line.
                foreach (CadElement wall in targets)
                {
                    deleteSpan(wall, sp, ep, type, isStroked);
                }
            }

            /// <summary>
            /// 壁の直線の辺のうち sp-ep に重なる部分を、重なりの両端で切り分けて、
            /// 重なる辺に壁消しの種類と線を描くかどうかを付ける。その種類の部分壁の属性も作る
            /// </summary>
            public static void deleteSpan(CadElement wall, Point sp, Point ep, KabeDeleteType type, bool isStroked)
            {
                // A room takes its wall drawing from getKabe but its vertices from its own
                // geometry; any other element must itself be a CadDraws to be handled.
                CadDraws draws = wall is CadRoom ? (wall as CadRoom).getKabe() : wall as CadDraws;
                CadGeometry geom = wall is CadRoom ? (wall as CadRoom).getCadGeometry() : draws?.getCadGeometry();
                // An element without geometry is left unchanged.
                if (geom == null)
                {
                    return;
                }
                if (draws != null)
                {
                    // Partial-wall attributes are created before any edge is split, and only when
                    // there is a drawing to hold them.
                    CadDraws.MakePartialWallAttr(draws, type, PenLineCap.Flat);
                }
                // The bound is re-evaluated on each pass because inserted points lengthen the
                // list; closed outlines also include the edge from the last point back to the
                // first.
                for (int i = 0; i < (geom.loop ? geom.Points.Count : geom.Points.Count - 1); i++)
                {
                    // Only straight edges that start at a GeomPoint are split; other point kinds
                    // are left as they are.
                    if (!(geom.Points[i] is GeomPoint))
                    {
                        continue;
                    }
                    Point p0 = geom.Points[i].Point;
                    Point p1 = geom.Points[(i + 1) % geom.Points.Count].Point;
                    // 重なりの両端(p0に近い方がosp)を辺に加える。後から加えたospが前になる
                    int shift = 0;
                    if (CadCom.overlapRange(sp, ep, p0, p1, out Point? osp, out Point? oep))
                    {
                        // The far end is inserted first so the near end still lies on edge i,
                        // between p0 and the new point, when it is inserted; edge (0,0)-(10,0)
                        // with sp-ep (3,0)-(6,0) becomes (0,0),(3,0),(6,0),(10,0) with shift 2.
                        if (insertPoint(geom, oep.Value, i))
                        {
                            shift++;
                        }
                        if (insertPoint(geom, osp.Value, i))
                        {
                            shift++;
                        }
                    }
                    // 切り分けた辺のうち、両端が sp-ep 上にある辺が消す部分
                    for (int t = i; t <= i + shift; t++)
                    {
                        // Checks the shift+1 edges now between p0 and p1; in the example only
                        // (3,0)-(6,0) has both ends on the line and gets the type, while
                        // (0,0)-(3,0) and (6,0)-(10,0) keep theirs.
                        if (CadCom.isOnlineSpan(geom.Points[t].Point, sp, ep) &&
                            CadCom.isOnlineSpan(geom.Points[(t + 1) % geom.Points.Count].Point, sp, ep))
                        {
                            geom.Points[t].strokeType = type;
                            geom.Points[t].isStroked = isStroked;
                        }
                    }
                    // Skips the inserted pieces so the next pass starts at the edge that
                    // originally followed p1.
                    i += shift;
                }
                // 同じ種類で一直線に続く頂点をまとめる
                geom.NormalizePoints();
            }

            /// <summary>
            /// 辺 index 上にある p を、まだ同じ点が無ければ辺の途中に加える。
            /// 分けた後ろの辺も元の辺の種類のまま
            /// </summary>
            private static bool insertPoint(CadGeometry cg, Point p, int index)
            {
                CadGeom g = cg.Points[index];
                // The point is refused when it already exists anywhere in the outline or does not
                // lie on the edge, and then it does not count towards the caller's shift.
                if (cg.Points.Exists(x => x.Point == p) ||
                    !CadCom.isOnlineSpan(p, g.Point, cg.Points[(index + 1) % cg.Points.Count].Point))
                {
                    return false;
                }
                // The new point takes the stroke settings of the edge it splits, so both halves
                // start out identical.
                cg.Points.Insert(index + 1, new GeomPoint() { Point = p, isStroked = g.isStroked, strokeType = g.strokeType });
                return true;
            }
        }

        /// <summary>
        /// 壁消去(範囲指定)。壁の直線の辺のうち矩形の中にある部分を消す
        /// </summary>
        private class KabeDeleteRangeCommand : CadTransformCommand
        {
            private Rect rect;
            private KabeDeleteType type;
            private bool isStroked;

            public KabeDeleteRangeCommand(string message, CadFigure fig, List<CadElement> walls, Rect rect, KabeDeleteType type, bool isStroked) : base(message, fig)
            {
                this.targets = walls;
                this.rect = rect;
                this.type = type;
                this.isStroked = isStroked;
            }

            public override void execCommand()
            {
                foreach (CadElement wall in targets)
                {
                    CadGeometry geom = wall is CadRoom ? (wall as CadRoom).getCadGeometry() : (wall as CadDraws)?.getCadGeometry();
                    if (geom == null)
                    {
                        continue;
                    }
                    // 切り分ける前の辺で、矩形の中の部分を先に求めておく
                    List<Point[]> spans = new List<Point[]>();
                    int count = geom.loop ? geom.Points.Count : geom.Points.Count - 1;
                    for (int i = 0; i < count; i++)
                    {
                        // Only straight edges are clipped, and a span is kept only when a part of
                        // nonzero length lies inside the rectangle.
                        if (geom.Points[i] is GeomPoint &&
                            clip(geom.Points[i].Point, geom.Points[(i + 1) % geom.Points.Count].Point, out Point a, out Point b))
                        {
                            spans.Add(new Point[] { a, b });
                        }
                    }
                    // Spans were collected against the unsplit outline; each is then passed to the
                    // line-based deletion, which searches every edge again for it.
                    foreach (Point[] span in spans)
                    {
                        KabeDeleteCommand.deleteSpan(wall, span[0], span[1], type, isStroked);
                    }
                }
            }

            /// <summary>
            /// 線分 sp-ep のうち矩形の中にある部分 a-b を求める(長さのある部分が無いときはfalse)
            /// </summary>
            private bool clip(Point sp, Point ep, out Point a, out Point b)
            {
                // Liang–Barsky clipping: the segment is sp + d·t for t in [0,1], and each
                // rectangle side narrows that interval.
                Vector d = ep - sp;
                double t0 = 0.0;
                double t1 = 1.0;
                // 左、右、上、下の辺の内側にある線分のパラメータの範囲を狭めていく
                double[] p = { -d.X, d.X, -d.Y, d.Y };
                double[] q = { sp.X - rect.Left, rect.Right - sp.X, sp.Y - rect.Top, rect.Bottom - sp.Y };
                for (int i = 0; i < 4; i++)
                {
                    // A segment parallel to a side lies wholly outside when q is negative, and
                    // setting t1 to -1 then empties the interval.
                    if (CadCom.almostZero(p[i]))
                    {
                        if (q[i] < 0)
                        {
                            t1 = -1.0;
                        }
                    }
                    else if (p[i] < 0)
                    {
                        // An entering side raises the start; with rectangle (0,0)-(10,10) and
                        // segment (-5,5)-(5,5), d=(10,0), p[0]=-10 and q[0]=-5 give t0=0.5.
                        t0 = Math.Max(t0, q[i] / p[i]);
                    }
                    else
                    {
                        // A leaving side lowers the end; in the example q[1]=15 over p[1]=10 gives
                        // 1.5, so t1 stays 1 and the result is (0,5)-(5,5).
                        t1 = Math.Min(t1, q[i] / p[i]);
                    }
                }
                a = sp + d * t0;
                b = sp + d * t1;
                // An empty interval or a clipped part that almostEqu treats as a single point
                // gives false.
                return t0 < t1 && !CadCom.almostEqu(a, b);
            }
        }
        #endregion

        #region 建具再配置コマンド
        /// <summary>
        /// 建具の向き(方向コード)を変える
        /// </summary>
        private class CadRelocateTateguCommand : CadCommand
        {
            private CadTategu tategu;
            private int oldDircode;
            private int newDircode;

            public CadRelocateTateguCommand(CadFigure fig, CadTategu tategu, int dircode) : base("建具変更", fig)
            {
                this.tategu = tategu;
                this.newDircode = dircode;
            }

            public override void execCommand()
            {
                // The old code is read at execution time, so undo returns to whatever the door had
                // just before this command ran.
                oldDircode = tategu.dc;
                tategu.dc = newDircode;
            }

            /// <summary>
            /// Overrides the list-restoring undo of the base class, since only this one field
            /// changes.
            /// </summary>
            public override void undo()
            {
                tategu.dc = oldDircode;
            }

            public override void redo()
            {
                tategu.dc = newDircode;
            }
        }
        #endregion
    }
}

namespace IxbeZo.Commands
{
    using IxbeZo.CadLib;

    /// <summary>
    /// 実行、やり直し、元に戻すの処理を渡して使うコマンド
    /// </summary>
    public class LambdaCommand : CadView.CadCommand
    {
        /// <summary>
        /// Any action left null makes the matching step do nothing.
        /// </summary>
        public Action doInvoke;
        public Action doRedo;
        public Action doUndo;

        public LambdaCommand(string message, CadFigure fig) : base(message, fig)
        {
        }

        public override void execCommand()
        {
            // Runs between the base class's list snapshots, so the command enters the history even
            // when no action was given.
            doInvoke?.Invoke();
        }

        /// <summary>
        /// Redo and undo use only the given actions; the list snapshots taken by invoke are not
        /// used for them.
        /// </summary>
        public override void redo()
        {
            doRedo?.Invoke();
        }

        public override void undo()
        {
            doUndo?.Invoke();
        }
    }
}
