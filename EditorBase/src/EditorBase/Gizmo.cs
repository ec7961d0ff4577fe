using System.Windows.Forms;
using System.Collections.Generic;
using Engine;
using Engine.MathEx;

namespace EditorBase {
    /// <summary>
    ///    Базовый класс для визуального инструмента.
    /// </summary>
    public abstract partial class Gizmo {
        /// <summary>
        /// Single shared instance: Init installs it, Shutdown clears it, and Instance returns null
        /// outside that window.
        /// </summary>
        static Gizmo gizmo;

        Modes mode;
        TransformModes transformMode;
        List<GizmoObject> objects = new List<GizmoObject>();

        /// <summary>
        /// Indexed by (int)mode, so every Modes value must fall in 0..3. The slots stay null until
        /// Instance_Init fills them, so forwarding input before Init would dereference null.
        /// </summary>
        GizmoPart[] gizmoTypes = new GizmoPart[ 4 ];

        int handleSizeInPixels = 100;
        int pickToleranceInPixels = 5;

        bool active = true;

        /// <summary>
        ///    Конструктор.
        /// </summary>
        protected Gizmo()
        {
        }

        /// <summary>
        ///    Генерируется при изменении режима.
        /// </summary>
        public event System.EventHandler ModeChanged = null;

        /// <summary>
        ///    Инициализация инструмента.
        /// </summary>
        /// <param name="overridedObject">Объект, заменяющий инструмент по умолчанию.</param>
        public static void Init( Gizmo overridedObject )
        {
            System.Diagnostics.Trace.Assert( overridedObject != null );
            // Only one instance may be installed at a time, so Shutdown must run before a second
            // Init.
            System.Diagnostics.Trace.Assert( gizmo == null );
            gizmo = overridedObject;
            // Instance_Init runs only after the static field is set, so code it triggers can
            // already reach Instance.
            gizmo.Instance_Init();
        }

        /// <summary>
        ///    Выключить инструмент.
        /// </summary>
        public static void Shutdown()
        {
            // Calling Shutdown with nothing installed does nothing, so repeated calls are
            // harmless.
            if ( gizmo != null ) {
                gizmo.Instance_Shutdown();
                gizmo = null;
            }
        }

        /// <summary>
        ///    Доступ к экземпляру объекта.
        /// </summary>
        public static Gizmo Instance
        {
            get { return gizmo; }
        }

        void Instance_Init()
        {
            // add gizmos
            gizmoTypes[ 0 ] = new GizmoPart();
            gizmoTypes[ 1 ] = new GizmoDebugDrawer();
            gizmoTypes[ 2 ] = new TransformHandle2();
            gizmoTypes[ 3 ] = new TransformHandle();

            // If mode already equals None, the setter returns early and ModeChanged is not raised
            // here.
            Mode = Modes.None;
        }

        void Instance_Shutdown()
        {
        }

        /// <summary>
        ///    Режим инструмента.
        /// </summary>
        public Modes Mode
        {
            get { return mode; }
            set
            {
                // The equality guard means ModeChanged fires only on a real change, never for
                // repeated assignment of the same value.
                if ( mode == value )
                    return;
                mode = value;

                if ( ModeChanged != null )
                    ModeChanged( this, new System.EventArgs() );
            }
        }

        /// <summary>
        ///    Режим инструмента трансформации.
        /// </summary>
        public TransformModes TransformMode
        {
            get { return transformMode; }
            set
            {
                if ( transformMode == value )
                    return;
                transformMode = value;

                // TransformMode raises the same ModeChanged event as Mode, so subscribers cannot
                // tell from the event which of the two changed.
                if ( ModeChanged != null )
                    ModeChanged( this, new System.EventArgs() );
            }
        }

        /// <summary>
        ///    Выбранные объекты.
        /// </summary>
        public List<GizmoObject> Objects
        {
            // Returns the live list rather than a copy; adding or removing items changes the
            // selection every method here iterates.
            get { return objects; }
        }

        /// <summary>
        ///    Реагирует на событие нажатия клавиши.
        /// </summary>
        /// <param name="e">Информация о событие.</param>
        /// <returns>Управляется ли объект нажатыми клавишами.</returns>
        public bool OnKeyDown( KeyEventArgs e )
        {
            // When inactive, handlers return false so the caller treats the key as unhandled and
            // can process it elsewhere.
            if ( !Active )
                return false;

            // All input, tick and render calls go only to the part stored for the current mode.
            return gizmoTypes[ (int)mode ].OnKeyDown( e );
        }

        /// <summary>
        ///    Реагирует на событие отпускания клавиши.
        /// </summary>
        /// <param name="e">Информация о событие.</param>
        /// <returns>Управляется ли объект нажатыми клавишами.</returns>
        public bool OnKeyUp( KeyEventArgs e )
        {
            if ( !Active )
                return false;

            return gizmoTypes[ (int)mode ].OnKeyUp( e );
        }

        /// <summary>
        ///    Реагирует на событие нажатия кнопки мыши.
        /// </summary>
        /// <param name="button">Кнопка мыши.</param>
        /// <returns>Управляется ли объект нажатыми кнопками.</returns>
        public bool OnMouseDown( MouseButtons button )
        {
            if ( !Active )
                return false;

            return gizmoTypes[ (int)mode ].OnMouseDown( button );
        }

        /// <summary>
        ///    Реагирует на событие отпускания кнопки мыши.
        /// </summary>
        /// <param name="button">Кнопка мыши.</param>
        /// <returns>Управляется ли объект нажатыми кнопками.</returns>
        public bool OnMouseUp( MouseButtons button )
        {
            if ( !Active )
                return false;

            return gizmoTypes[ (int)mode ].OnMouseUp( button );
        }

        /// <summary>
        ///    Реагирует на двойной клик кнопки мыши.
        /// </summary>
        /// <param name="button">Кнопка мыши.</param>
        /// <returns>Управляется ли объект нажатыми кнопками.</returns>
        public bool OnMouseDoubleClick( MouseButtons button )
        {
            if ( !Active )
                return false;

            return gizmoTypes[ (int)mode ].OnMouseDoubleClick( button );
        }

        /// <summary>
        ///    Реагирует на событие движения мыши.
        /// </summary>
        /// <param name="mouse">Позиция мыши.</param>
        public void OnMouseMove( Vec2 mouse )
        {
            if ( !Active )
                return;
            gizmoTypes[ (int)mode ].OnMouseMove( mouse );
        }

        /// <summary>
        ///    Необходимо вызывать атрибут на каждом кадре.
        /// </summary>
        /// <param name="delta">Время кадра в секундах.</param>
        public void OnTick( float delta )
        {
            if ( !Active )
                return;
            gizmoTypes[ (int)mode ].OnTick( delta );
        }

        /// <summary>
        ///    Рендер гизмо в 3d пространстве.
        /// </summary>
        public void OnRender()
        {
            if ( !Active )
                return;
            gizmoTypes[ (int)mode ].OnRender();
        }

        /// <summary>
        ///    Рендер гизмо в 2d пространстве.
        /// </summary>
        public void OnRenderUI()
        {
            if ( !Active )
                return;
            gizmoTypes[ (int)mode ].OnRenderUI();
        }

        /// <summary>
        ///    Получить центр всех выбранных объектов.
        /// </summary>
        /// <returns>Искомая точка.</returns>
        Vec3 GetObjectsCenter()
        {
            // An empty selection trips this assert before the division by Count.
            System.Diagnostics.Trace.Assert( Objects.Count > 0 );

            Vec3 c = Vec3.Zero;
            foreach ( GizmoObject obj in Objects )
                c += obj.Position;
            // Arithmetic mean of positions, for example (0,0,0) and (2,4,6) give (1,2,3).
            return c / Objects.Count;
        }

        /// <summary>
        ///    Генерируется для поиска объекта при нажатии на него мышкой.
        /// </summary>
        public event PickObjectByCursorDelegate PickObjectByCursor;

        GizmoObject PickObjectByCursorWrap()
        {
            GizmoObject result = null;
            // Result is null when nobody subscribes or the handler leaves it null. With several
            // handlers, the out value comes from the last one invoked.
            if ( PickObjectByCursor != null )
                PickObjectByCursor( out result );
            return result;
        }

        /// <summary>
        ///    Получить значение, при котором происходит 'привязка' перемещения.
        /// </summary>
        /// <returns>Неотрицательное число.</returns>
        protected abstract float OnGetSnapMove();

        /// <summary>
        ///    Получить значение, при котором происходит 'привязка' вращения.
        /// </summary>
        /// <returns>Неотрицательное число.</returns>
        protected abstract Degree OnGetSnapRotate();

        /// <summary>
        ///    Получить значение, при котором происходит 'привязка' масштабирования.
        /// </summary>
        /// <returns>Неотрицательное число.</returns>
        protected abstract float OnGetSnapScale();

        /// <summary>
        ///    Событие начала о изменения.
        /// </summary>
        public event ChangeMofidyStateDelegate BeginModify = null;
        /// <summary>
        ///    Событие фиксирования изменений.
        /// </summary>
        public event ChangeMofidyStateDelegate CommitModify = null;
        /// <summary>
        ///    Событие отмены изменений.
        /// </summary>
        public event ChangeMofidyStateDelegate CancelModify = null;

        void OnBeginModify()
        {
            // Objects are notified before the BeginModify subscribers, so the subscribers see
            // objects already in modify state.
            foreach ( GizmoObject obj in Objects )
                obj.OnBeginModify();

            if ( BeginModify != null )
                BeginModify();
        }

        void OnCommitModify()
        {
            // Objects finish their edit before CommitModify subscribers run.
            foreach ( GizmoObject obj in Objects )
                obj.OnEndModify();

            if ( CommitModify != null )
                CommitModify();
        }

        void OnCancelModify()
        {
            foreach ( GizmoObject obj in Objects )
                obj.OnModifyUpdated();

            if ( CancelModify != null )
                CancelModify();
        }

        /// <summary>
        ///    Событие клонирования выделенных объектов.
        /// </summary>
        public event CloneAndSelectObjectsDelegate CloneAndSelectObjects = null;

        void OnCloneAndSelectObjects()
        {
            if ( CloneAndSelectObjects != null )
                CloneAndSelectObjects();
        }

        /// <summary>
        /// True as soon as any selected object allows moving; false for an empty selection.
        /// </summary>
        bool HavePositionModifies()
        {
            foreach ( GizmoObject obj in Objects )
                if ( obj.IsAllowMove() )
                    return true;
            return false;
        }
    }
}
