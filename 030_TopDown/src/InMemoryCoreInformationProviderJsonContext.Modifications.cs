/*
 * Supplies System.Text.Json metadata and direct write paths for modification groups, modification
 * sets, modification types, their arrays, and cleavage inhibitors, as one part of a serializer
 * context. Each public property resolves its JsonTypeInfo through Options on first read and caches
 * it in a backing field. Each Create_ method builds object or array metadata unless a runtime
 * converter already covers the type, then marks this context as the originating resolver. Reading
 * goes through constructors fed by Position-ordered parameter descriptors, while writing uses
 * getter-only property descriptors or the SerializeHandler methods, and array handlers pass each
 * element to the matching object handler.
 */
namespace TopDown
{
    internal partial class InMemoryCoreInformationProviderJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the metadata for ModificationGroup. Deserialization goes through its
        /// three-argument constructor, and serialization can use ModificationGroupSerializeHandler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationGroup> Create_ModificationGroup(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationGroup> jsonTypeInfo;
            // When the helper succeeds, jsonTypeInfo already comes from a converter found on the
            // options, and none of the metadata below is built. Only the OriginatingResolver stamp
            // is applied to it.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TopDown.Biochemistry.ModificationGroup>(options, out jsonTypeInfo))
            {
                // ObjectCreator is null because there is no parameterless path, so reading must
                // use the parameterized creator. Its args array is indexed by the Position values
                // in ModificationGroupCtorParamInit, so args[0] is the int id, args[1] the name
                // and args[2] the bool flag; reordering either side alone breaks the casts.
                // Property metadata is passed as a lambda so ModificationGroupPropInit runs only
                // when the library asks for it, and it captures this call's options.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::TopDown.Biochemistry.ModificationGroup> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new TopDown.Biochemistry.ModificationGroup((int)args[0], (string)args[1], (bool)args[2]),
                    PropertyMetadataInitializer = _ => ModificationGroupPropInit(options),
                    ConstructorParameterMetadataInitializer = ModificationGroupCtorParamInit,
                    SerializeHandler = ModificationGroupSerializeHandler
                };

                // CreateObjectInfo combines the creator, the initializers and the fast-path
                // handler into one JsonTypeInfo bound to these options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::TopDown.Biochemistry.ModificationGroup>(options, objectInfo);
                // Null means this type adds no number-handling override of its own, so the setting
                // on the options applies.
                jsonTypeInfo.NumberHandling = null;
            }

            // Applied on both branches, so a converter-backed info is also attributed to this
            // context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Describes the three readable members of ModificationGroup in write order. Setter is null
        /// on each, so reading can fill values only through the constructor parameters of the same
        /// names.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ModificationGroupPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The size must match the three entries filled below; a slot left empty would hand the
            // library a null entry.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            // Describes Id as an int, which reaches the getter as object and is cast back to
            // ModificationGroup.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>()
            {
                // Converter null defers to whatever converter the options resolve for int.
                // PropertyName null for JsonPropertyName means the CLR name Id is used, adjusted
                // by any naming policy on the options.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TopDown.Biochemistry.ModificationGroup),
                Converter = null,
                Getter = static obj => ((global::TopDown.Biochemistry.ModificationGroup)obj).Id,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null
            };
            // CreatePropertyInfo binds the descriptor to options, so the resulting info belongs to
            // this options instance only.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

            // Name is a string, so a null Name is carried through the getter unchanged.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TopDown.Biochemistry.ModificationGroup),
                Converter = null,
                Getter = static obj => ((global::TopDown.Biochemistry.ModificationGroup)obj).Name,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null
            };
            // Second slot, matching Name at constructor Position 1.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            // IsSystemRole is read back through the bool constructor parameter isSystemRole.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TopDown.Biochemistry.ModificationGroup),
                Converter = null,
                Getter = static obj => ((global::TopDown.Biochemistry.ModificationGroup)obj).IsSystemRole,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsSystemRole",
                JsonPropertyName = null
            };
            // Third slot; the array is now full and ready to return.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info2);

            return properties;
        }

        /// <summary>
        /// Fast-path writer that emits an object directly without walking the property metadata.
        /// Its key order is Id, Name, IsSystemRole, matching ModificationGroupPropInit.
        /// </summary>
        private void ModificationGroupSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::TopDown.Biochemistry.ModificationGroup value)
        {
            // A null group becomes a JSON null literal rather than an empty object, and the method
            // returns before any object is started.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // Keys come from the PropName_ fields, so they stay in step with the metadata only as
            // long as those fields hold the same names.
            writer.WriteStartObject();
            writer.WriteNumber(PropName_Id, value.Id);
            // Utf8JsonWriter.WriteString writes a JSON null for a null string, so a group with no
            // Name still yields a well-formed property.
            writer.WriteString(PropName_Name, value.Name);
            writer.WriteBoolean(PropName_IsSystemRole, value.IsSystemRole);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Parameter descriptors whose Name values let the library match JSON members to
        /// constructor arguments. When a member is missing from the input, the listed DefaultValue
        /// is passed instead: an object with no Id gives 0, no Name gives null and no IsSystemRole
        /// gives false.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ModificationGroupCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // HasDefaultValue is false because the constructor declares no optional
                // parameters. The default(int)! value is only what gets boxed into args when the
                // member is absent.
                Name = "id",
                ParameterType = typeof(int),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = default(int)!
            },
            new()
            {
                Name = "name",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null
            },
            new()
            {
                Name = "isSystemRole",
                ParameterType = typeof(bool),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = default(bool)!
            }
        };

        /// <summary>
        /// The first read asks Options for the array metadata and stores it in the backing field,
        /// so later reads skip the lookup. The cast holds because GetTypeInfo returns the typed
        /// info for the requested type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationGroup[]> ModificationGroupArray => _ModificationGroupArray ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationGroup[]>)Options.GetTypeInfo(typeof(global::TopDown.Biochemistry.ModificationGroup[]));

        /// <summary>
        /// Builds array metadata for ModificationGroup[] following the same converter check and
        /// resolver stamp as the object case.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationGroup[]> Create_ModificationGroupArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationGroup[]> jsonTypeInfo;
            // As for the element type, a converter found on the options replaces the array
            // metadata built below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TopDown.Biochemistry.ModificationGroup[]>(options, out jsonTypeInfo))
            {
                // ObjectCreator is null because an array has no parameterless constructor; the
                // library builds arrays from its own reading buffer.
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::TopDown.Biochemistry.ModificationGroup[]> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = ModificationGroupArraySerializeHandler,
                };

                // CreateArrayInfo takes the element type argument, so element reading goes through
                // whatever ModificationGroup metadata the options resolve.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo<global::TopDown.Biochemistry.ModificationGroup>(options, collectionInfo);
                // No array-level number-handling override, so the options' setting still applies.
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes the array directly; element order is the array's index order from 0 to Length -
        /// 1.
        /// </summary>
        private void ModificationGroupArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::TopDown.Biochemistry.ModificationGroup[] value)
        {
            // A null array becomes JSON null, which is different from an empty array, written as
            // [].
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            // Null elements are allowed: each one reaches ModificationGroupSerializeHandler, which
            // writes null in its place.
            for (int i = 0; i < value.Length; i++)
            {
                // Calling the object handler directly keeps the whole array on the fast path
                // instead of resolving element metadata for each item.
                ModificationGroupSerializeHandler(writer, value[i]);
            }

            // Closes the array even when Length is 0, giving [].
            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached accessor for ModificationSet metadata, resolved through Options on first read
        /// like the array accessors.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationSet> ModificationSet => _ModificationSet ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationSet>)Options.GetTypeInfo(typeof(global::TopDown.Biochemistry.ModificationSet));

        /// <summary>
        /// Builds metadata for ModificationSet, whose four string members are all supplied through
        /// its constructor.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationSet> Create_ModificationSet(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationSet> jsonTypeInfo;
            // A converter found on the options takes over here, and the four-string metadata below
            // is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TopDown.Biochemistry.ModificationSet>(options, out jsonTypeInfo))
            {
                // The creator casts all four args to string in Position order id, description,
                // homeUrl, modificationUrl. Since every argument has the same type, a swapped
                // Position would not fail a cast and would instead silently place values in the
                // wrong members.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::TopDown.Biochemistry.ModificationSet> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new TopDown.Biochemistry.ModificationSet((string)args[0], (string)args[1], (string)args[2], (string)args[3]),
                    PropertyMetadataInitializer = _ => ModificationSetPropInit(options),
                    ConstructorParameterMetadataInitializer = ModificationSetCtorParamInit,
                    SerializeHandler = ModificationSetSerializeHandler
                };

                // Combines the creator, the lazy property list and the direct writer into one info
                // bound to options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::TopDown.Biochemistry.ModificationSet>(options, objectInfo);
                // Leaves number handling to the options, although this type has no numeric
                // members.
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Lists the four getter-only string members in the same order as the constructor and the
        /// direct writer.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ModificationSetPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Four slots, one for each member listed below.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

            // Id here is a string, unlike the int Id of ModificationGroup and ModificationType, so
            // it gets a string-typed descriptor.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                // The getter casts obj to ModificationSet; the library passes only instances of
                // the declaring type.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TopDown.Biochemistry.ModificationSet),
                Converter = null,
                Getter = static obj => ((global::TopDown.Biochemistry.ModificationSet)obj).Id,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null
            };
            // First slot, matching constructor Position 0.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TopDown.Biochemistry.ModificationSet),
                Converter = null,
                Getter = static obj => ((global::TopDown.Biochemistry.ModificationSet)obj).Description,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Description",
                JsonPropertyName = null
            };
            // Description fills slot 1 and lines up with the description parameter.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TopDown.Biochemistry.ModificationSet),
                Converter = null,
                Getter = static obj => ((global::TopDown.Biochemistry.ModificationSet)obj).HomeUrl,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HomeUrl",
                JsonPropertyName = null
            };
            // HomeUrl fills slot 2; it is described as a plain string, so no URL checking is
            // applied here.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TopDown.Biochemistry.ModificationSet),
                Converter = null,
                Getter = static obj => ((global::TopDown.Biochemistry.ModificationSet)obj).ModificationUrl,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ModificationUrl",
                JsonPropertyName = null
            };
            // ModificationUrl fills the last slot, completing the array.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

            return properties;
        }

        /// <summary>
        /// Direct writer for a set, with keys in the order Id, Description, HomeUrl,
        /// ModificationUrl.
        /// </summary>
        private void ModificationSetSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::TopDown.Biochemistry.ModificationSet value)
        {
            // A null set is written as JSON null and nothing else.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Each WriteString call emits a JSON null when the member is null, so a set with only
            // an Id still writes all four keys.
            writer.WriteString(PropName_Id, value.Id);
            writer.WriteString(PropName_Description, value.Description);
            writer.WriteString(PropName_HomeUrl, value.HomeUrl);
            writer.WriteString(PropName_ModificationUrl, value.ModificationUrl);
            writer.WriteEndObject();
        }

        /// <summary>
        /// For reading, every parameter is a string without a declared default, so any member
        /// missing from the JSON reaches the constructor as null.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ModificationSetCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // The name id is matched to the JSON member that the Id property is written under.
                Name = "id",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null
            },
            new()
            {
                Name = "description",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null
            },
            new()
            {
                Name = "homeUrl",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null
            },
            new()
            {
                Name = "modificationUrl",
                ParameterType = typeof(string),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null
            }
        };

        /// <summary>
        /// Cached accessor for ModificationSet[] metadata, filled on first read through Options.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationSet[]> ModificationSetArray => _ModificationSetArray ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationSet[]>)Options.GetTypeInfo(typeof(global::TopDown.Biochemistry.ModificationSet[]));

        /// <summary>
        /// Array metadata for sets, using the same converter check and resolver stamp as the other
        /// Create_ methods.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationSet[]> Create_ModificationSetArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationSet[]> jsonTypeInfo;
            // A converter on the options for ModificationSet[] wins over the collection metadata
            // below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TopDown.Biochemistry.ModificationSet[]>(options, out jsonTypeInfo))
            {
                // There is no array constructor to call, so ObjectCreator stays null and only the
                // direct writer is supplied.
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::TopDown.Biochemistry.ModificationSet[]> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = ModificationSetArraySerializeHandler,
                };

                // Element reading relies on the ModificationSet metadata resolved from the same
                // options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo<global::TopDown.Biochemistry.ModificationSet>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes a set array by handing each element to ModificationSetSerializeHandler.
        /// </summary>
        private void ModificationSetArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::TopDown.Biochemistry.ModificationSet[] value)
        {
            // A null array becomes null; an empty one becomes [].
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            // Elements are written in index order, and a null element becomes null inside the
            // array.
            for (int i = 0; i < value.Length; i++)
            {
                ModificationSetSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached accessor for ModificationType metadata, filled through Options on first read.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationType> ModificationType => _ModificationType ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationType>)Options.GetTypeInfo(typeof(global::TopDown.Biochemistry.ModificationType));

        /// <summary>
        /// Builds metadata for ModificationType, which is read through an (int, string, string)
        /// constructor.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationType> Create_ModificationType(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Biochemistry.ModificationType> jsonTypeInfo;
            // When a converter on the options covers ModificationType, its info is returned after
            // the resolver stamp.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TopDown.Biochemistry.ModificationType>(options, out jsonTypeInfo))
            {
                // The args positions are 0 for the int id, 1 for name and 2 for color, as listed
                // in ModificationTypeCtorParamInit.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::TopDown.Biochemistry.ModificationType> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new TopDown.Biochemistry.ModificationType((int)args[0], (string)args[1], (string)args[2]),
                    PropertyMetadataInitializer = _ => ModificationTypePropInit(options),
                    ConstructorParameterMetadataInitializer = ModificationTypeCtorParamInit,
                    SerializeHandler = ModificationTypeSerializeHandler
                };

                // Creates the object info that pairs these settings with options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::TopDown.Biochemistry.ModificationType>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Lists Id, Name and Color as getter-only members, in the same order the direct writer
        /// emits them.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ModificationTypePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Three slots for the three members below.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            // Id is an int here, so the int converter from the options handles it.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TopDown.Biochemistry.ModificationType),
                Converter = null,
                Getter = static obj => ((global::TopDown.Biochemistry.ModificationType)obj).Id,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null
            };
            // Slot 0 lines up with constructor Position 0.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

            // Name is an ordinary string member read back through the name parameter.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TopDown.Biochemistry.ModificationType),
                Converter = null,
                Getter = static obj => ((global::TopDown.Biochemistry.ModificationType)obj).Name,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null
            };
            // Slot 1 holds Name.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            // Color is described as a plain string, so its contents are written and read as text
            // with no format check.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TopDown.Biochemistry.ModificationType),
                Converter = null,
                Getter = static obj => ((global::TopDown.Biochemistry.ModificationType)obj).Color,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Color",
                JsonPropertyName = null
            };
            // Slot 2 completes the array.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            return properties;
        }

        /// <summary>
        /// Direct writer for a type: Id as a JSON number, Name and Color as strings.
        /// </summary>
        private void ModificationTypeSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::TopDown.Biochemistry.ModificationType value)
        {
            // A null type is written as JSON null.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // WriteNumber emits the int Id as a bare number, so a value of 7 appears as 7 rather
            // than "7".
            writer.WriteNumber(PropName_Id, value.Id);
            writer.WriteString(PropName_Name, value.Name);
            writer.WriteString(PropName_Color, value.Color);
            writer.WriteEndObject();
        }
        /// <summary>
        /// Parameter descriptors for reading: a missing Id arrives as 0, while a missing name or
        /// color arrives as null.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ModificationTypeCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Only the id parameter has a non-null default, because it is the only value-type
                // parameter.
                Name = "id",
                ParameterType = typeof(int),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = default(int)!
            },
            new()
            {
                Name = "name",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null
            },
            new()
            {
                Name = "color",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null
            }
        };

        /// <summary>
        /// Cached accessor for CleavageInhibitor metadata, resolved through Options on first read.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Digestion.CleavageInhibitor> CleavageInhibitor => _CleavageInhibitor ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Digestion.CleavageInhibitor>)Options.GetTypeInfo(typeof(global::TopDown.Digestion.CleavageInhibitor));

        /// <summary>
        /// Builds metadata for CleavageInhibitor, which is read through a constructor taking a
        /// string and a Terminus.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Digestion.CleavageInhibitor> Create_CleavageInhibitor(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::TopDown.Digestion.CleavageInhibitor> jsonTypeInfo;
            // When a converter on the options covers CleavageInhibitor, the metadata below is
            // skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TopDown.Digestion.CleavageInhibitor>(options, out jsonTypeInfo))
            {
                // args[1] is cast to Terminus, so the entry at Position 1 must hold a Terminus
                // value. The property list, parameter list and direct writer are supplied by the
                // CleavageInhibitor-named members.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::TopDown.Digestion.CleavageInhibitor> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new TopDown.Digestion.CleavageInhibitor((string)args[0], (global::TopDownProteomics.Proteomics.Terminus)args[1]),
                    PropertyMetadataInitializer = _ => CleavageInhibitorPropInit(options),
                    ConstructorParameterMetadataInitializer = CleavageInhibitorCtorParamInit,
                    SerializeHandler = CleavageInhibitorSerializeHandler
                };

                // Creates the object info from these settings, bound to options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::TopDown.Digestion.CleavageInhibitor>(options, objectInfo);
                // No type-level number-handling override; the options decide.
                jsonTypeInfo.NumberHandling = null;
            }

            // Stamped in both cases so that the info records this context as its source.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
