/*
 * Turns horizontal drags of a handle into whole-number complexity levels and reports level changes
 * through ValueChanged. The handle's left offset is the level times scaleUnitSize, which
 * Canvas_SizeChanged recomputes from the canvas width. MouseDown records the start point and takes
 * mouse capture, MouseMove tracks and clamps the handle and updates the level, and MouseUp snaps
 * the handle back to the level's position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JigsawPuzzle
{
    /// <summary>
    /// 复杂度等级滑动条类，支持拖放调节
    /// </summary>
    public partial class SlideBar : UserControl
    {
        /// <summary>
        /// 最低复杂度等级
        /// </summary>
        private Int32 minimumValue;

        /// <summary>
        /// 最高复杂度等级
        /// </summary>
        private Int32 maximumValue;

        /// <summary>
        /// 当前复杂度等级
        /// </summary>
        private Int32 currentValue;

        /// <summary>
        /// 量纲单位长度
        /// </summary>
        private Double scaleUnitSize;

        /// <summary>
        /// 是否捕获鼠标操作
        /// </summary>
        private Boolean mouseCaptured;

        /// <summary>
        /// 鼠标下沉位置
        /// </summary>
        private Point mouseDownPos;

        /// <summary>
        /// 鼠标下沉时滑块坐标
        /// </summary>
        private Double mouseDownGrabPosX;

        /// <summary>
        /// 滑块控制手柄宽度
        /// </summary>
        private const Double GrubWidth = 40;

        /// <summary>
        /// 复杂度等级改变后回调委托
        /// </summary>
        /// <param name="value">当前复杂度等级</param>
        public delegate void ValueChangedHandler(Int32 value);

        /// <summary>
        /// 复杂度等级改变事件
        /// </summary>
        public event ValueChangedHandler ValueChanged;

        /// <summary>
        /// 获取或设置最低复杂度等级
        /// </summary>
        public Int32 Minimum
        {
            get { return minimumValue; }
            set { minimumValue = value; }
        }

        /// <summary>
        /// 获取或设置最高复杂度等级
        /// </summary>
        public Int32 Maximum
        {
            get { return maximumValue; }
            set { maximumValue = value; }
        }

        /// <summary>
        /// 获取或设置当前复杂度等级
        /// </summary>
        public Int32 Value
        {
            get { return currentValue; }
            set
            {
                // Setting the level moves the handle but does not raise ValueChanged; only
                // dragging does. Before the first size change, scaleUnitSize is still 0, so the
                // handle sits at the left edge until Canvas_SizeChanged repositions it.
                currentValue = value;
                gridGrab.SetValue(Canvas.LeftProperty, scaleUnitSize * currentValue);
            }
        }

        /// <summary>
        /// 构造复杂度等级滑动条
        /// </summary>
        public SlideBar()
        {
            InitializeComponent();
            // These defaults give five levels, 0 through 4.
            minimumValue = 0;
            maximumValue = 4;
            currentValue = 0;
        }

        /// <summary>
        /// 滑动条大小改变事件处理
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            rectBackground.Width = e.NewSize.Width;
            // The handle's width is removed so the handle stays inside the bar at the top level;
            // for example, a width of 440 with levels 0 to 4 gives (440 - 40) / 4 = 100 per level.
            scaleUnitSize = (rectBackground.Width - GrubWidth) / (maximumValue - minimumValue);
            // The handle is re-placed for the current level so it stays aligned after a resize.
            gridGrab.SetValue(Canvas.LeftProperty, scaleUnitSize * currentValue);
        }

        /// <summary>
        /// 拖动手柄鼠标下沉事件处理
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void rectGrab_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mouseCaptured = true;
            // The start pointer and handle positions are stored so later moves work by offset and
            // the handle does not jump under the cursor.
            mouseDownPos = e.GetPosition(canvasRoot);
            mouseDownGrabPosX = (Double)gridGrab.GetValue(Canvas.LeftProperty);
            // Capture keeps move and up events coming to the handle even when the pointer leaves
            // it.
            gridGrab.CaptureMouse();
        }

        /// <summary>
        /// 拖动手柄鼠标移动事件处理
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void rectGrab_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseCaptured)
            {
                Point mousePosition = e.GetPosition(canvasRoot);
                Double moveLeft = mouseDownGrabPosX + mousePosition.X - mouseDownPos.X;
                // The offset is clamped between 0 and the top level's position, so the derived
                // level never goes past Maximum.
                if (moveLeft < 0)
                {
                    moveLeft = 0;
                }
                else if (moveLeft > scaleUnitSize * maximumValue)
                {
                    moveLeft = scaleUnitSize * maximumValue;
                }
                gridGrab.SetValue(Canvas.LeftProperty, moveLeft);

                // Flooring picks the level whose slot the handle has entered; with 100 per level,
                // dragging from 100 by +180 gives 280, so the level becomes 2.
                Int32 newValue = Convert.ToInt32(Math.Floor(moveLeft / scaleUnitSize));
                // ValueChanged fires only when the level actually changes, not on every pixel of
                // movement.
                if (newValue != currentValue)
                {
                    currentValue = newValue;
                    if (ValueChanged != null)
                    {
                        ValueChanged(currentValue);
                    }
                }
            }
        }

        /// <summary>
        /// 拖动手柄鼠标上升事件处理
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void rectGrab_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseCaptured = false;
            gridGrab.ReleaseMouseCapture();
            // On release the handle snaps to its level's exact position; in the example above, it
            // moves from 280 to 200.
            gridGrab.SetValue(Canvas.LeftProperty, scaleUnitSize * currentValue);
        }
    }
}
