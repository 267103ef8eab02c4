// Substitut d'Il2CppInterop.Runtime : objets à adresse propre, tableaux IL2CPP en
// mémoire native, et l'API IL2CPP qui décrit la disposition des champs. Les
// offsets sont calculés depuis les champs déclarés des types, comme IL2CPP les
// place : chaque champ à son alignement naturel.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime.InteropTypes {
    public class Il2CppObjectBase {
        private static long _nextAddress = 0x10000;

        /// <summary>
        /// Each parameterless object gets a made-up address 16 above the previous one, with no
        /// memory behind it, unlike Il2CppInterop, whose objects point to real IL2CPP objects.
        /// </summary>
        public Il2CppObjectBase() : this((IntPtr)Interlocked.Add(ref _nextAddress, 16)) {
        }

        public Il2CppObjectBase(IntPtr pointer) {
            Pointer = pointer;
        }

        public IntPtr Pointer { get; }

        /// <summary>
        /// Here TryCast is a plain managed "as" cast; Il2CppInterop instead checks the object's
        /// native IL2CPP class.
        /// </summary>
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays {
    // En-tête de quatre pointeurs (classe, moniteur, bornes, longueur), puis les
    // éléments. La mémoire n'est jamais rendue : c'est le ramasse-miettes
    // d'IL2CPP qui la tiendrait.
    public class Il2CppArrayBase<T> : Il2CppObjectBase {
        private static readonly int Header = 4 * IntPtr.Size;
        private static readonly NativeLayout Element = NativeLayout.Of(typeof(T));

        public Il2CppArrayBase(IntPtr pointer) : base(pointer) {
        }

        internal static IntPtr Allocate(int length) {
            var size = Header + length * Element.Size;
            var pointer = Marshal.AllocHGlobal(size);
            Marshal.Copy(new byte[size], 0, pointer, size);
            Marshal.WriteIntPtr(pointer, 3 * IntPtr.Size, (IntPtr)length);
            return pointer;
        }

        public int Length => (int)Marshal.ReadIntPtr(Pointer, 3 * IntPtr.Size);

        public T this[int index] {
            get => (T)Element.Read(At(index));
            set => Element.Write(At(index), value);
        }

        private IntPtr At(int index) {
            if ((uint)index >= (uint)Length) {
                throw new IndexOutOfRangeException();
            }

            return Pointer + Header + index * Element.Size;
        }
    }

    public class Il2CppStructArray<T> : Il2CppArrayBase<T> where T : unmanaged {
        public Il2CppStructArray(IntPtr pointer) : base(pointer) {
        }

        public Il2CppStructArray(T[] values) : base(Allocate(values.Length)) {
            for (var i = 0; i < values.Length; i++) {
                this[i] = values[i];
            }
        }
    }
}

namespace Il2CppInterop.Runtime {
    public static class Il2CppClassPointerStore<T> {
        /// <summary>
        /// This gives a GCHandle to the stub's layout object, unlike Il2CppInterop, where it is the
        /// pointer to the native IL2CPP class.
        /// </summary>
        public static IntPtr NativeClassPtr => NativeLayout.Of(typeof(T)).Handle;
    }

    // Offsets de champ rapportés après l'en-tête d'objet de deux pointeurs.
    public static class IL2CPP {
        public static IntPtr il2cpp_class_get_field_from_name(IntPtr clazz, string name) =>
            NativeLayout.From(clazz).Fields.FirstOrDefault(f => f.Info.Name == name)?.Handle ?? IntPtr.Zero;

        public static uint il2cpp_field_get_offset(IntPtr field) =>
            (uint)(((NativeField)GCHandle.FromIntPtr(field).Target).Offset + 2 * IntPtr.Size);

        public static int il2cpp_class_value_size(IntPtr klass, ref uint align) {
            var layout = NativeLayout.From(klass);
            align = (uint)layout.Align;
            return layout.Size;
        }
    }

    internal sealed class NativeField {
        public NativeField(System.Reflection.FieldInfo info, int offset) {
            Info = info;
            Offset = offset;
            Layout = NativeLayout.Of(info.FieldType);
            Handle = GCHandle.ToIntPtr(GCHandle.Alloc(this));
        }

        public System.Reflection.FieldInfo Info { get; }
        public int Offset { get; }
        public NativeLayout Layout { get; }
        public IntPtr Handle { get; }
    }

    // Disposition native d'un type : primitif ou énumération, référence d'objet
    // (son adresse), ou structure dont les champs suivent l'ordre de déclaration.
    internal sealed class NativeLayout {
        private static readonly Dictionary<Type, NativeLayout> Layouts = new();
        private readonly Type _type;
        private readonly Type _primitive;
        private readonly bool _reference;

        public int Size { get; }
        public int Align { get; }
        public List<NativeField> Fields { get; } = new();
        public IntPtr Handle { get; }

        public static NativeLayout Of(Type type) {
            lock (Layouts) {
                if (!Layouts.TryGetValue(type, out var layout)) {
                    layout = new NativeLayout(type);
                    Layouts[type] = layout;
                }

                return layout;
            }
        }

        public static NativeLayout From(IntPtr handle) => (NativeLayout)GCHandle.FromIntPtr(handle).Target;

        private NativeLayout(Type type) {
            _type = type;
            if (type.IsEnum || type.IsPrimitive) {
                _primitive = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
                Size = Align = Marshal.SizeOf(_primitive);
            } else if (typeof(Il2CppObjectBase).IsAssignableFrom(type)) {
                _reference = true;
                Size = Align = IntPtr.Size;
            } else if (type.IsValueType) {
                var offset = 0;
                Align = 1;
                var fields = type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                foreach (var info in fields.OrderBy(f => f.MetadataToken)) {
                    var field = Of(info.FieldType);
                    offset = (offset + field.Align - 1) / field.Align * field.Align;
                    Fields.Add(new NativeField(info, offset));
                    offset += field.Size;
                    Align = Math.Max(Align, field.Align);
                }

                Size = Math.Max(Align, (offset + Align - 1) / Align * Align);
            } else {
                throw new NotSupportedException($"pas de disposition native pour {type}");
            }

            Handle = GCHandle.ToIntPtr(GCHandle.Alloc(this));
        }

        public void Write(IntPtr at, object value) {
            if (_primitive != null) {
                Marshal.StructureToPtr(Convert.ChangeType(value, _primitive), at, false);
            } else if (_reference) {
                Marshal.WriteIntPtr(at, (value as Il2CppObjectBase)?.Pointer ?? IntPtr.Zero);
            } else {
                foreach (var field in Fields) {
                    field.Layout.Write(at + field.Offset, field.Info.GetValue(value));
                }
            }
        }

        public object Read(IntPtr at) {
            if (_primitive != null) {
                var value = Marshal.PtrToStructure(at, _primitive);
                return _type.IsEnum ? Enum.ToObject(_type, value) : value;
            }

            if (_reference) {
                var pointer = Marshal.ReadIntPtr(at);
                return pointer == IntPtr.Zero ? null : Activator.CreateInstance(_type, pointer);
            }

            var result = Activator.CreateInstance(_type);
            foreach (var field in Fields) {
                field.Info.SetValue(result, field.Layout.Read(at + field.Offset));
            }

            return result;
        }
    }
}
