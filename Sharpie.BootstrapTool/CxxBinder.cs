/*
 * Walks a Clang AST of C++ records and enums and builds C# syntax trees for a managed binding.
 * Selected enums become C# enums, and classes derived from the known root node classes become
 * partial classes with handle constructors, kind attributes and visitor Accept methods. Each
 * generated type goes into its own SyntaxTree in namespace Clang.Ast, and members are added to the
 * most recently pushed type through currentType. Order matters: a root class must be visited
 * before its subclasses can be bound, and the kind enums must already exist when a class is bound,
 * since the class looks up its kind member in the trees built so far. Meanwhile the AstVisitor and
 * DeclVisitor partial classes collect one Visit method per bound class, and Generate returns every
 * tree after adding using directives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Clang;
using Clang.Ast;
using ICSharpCode.NRefactory.CSharp;
using Sharpie.Bind;
using Sharpie.Bind.Massagers;
using Attribute = ICSharpCode.NRefactory.CSharp.Attribute;
using Type = System.Type;

namespace Sharpie.BootstrapTool
{
    /// <summary>
    /// Its enum and C++ record overrides drive all generation, and the results are read back
    /// through Generate.
    /// </summary>
    internal class CxxBinder : AstVisitor
    {
        /// <summary>
        /// Maps the qualified names of the root node classes to their binding state; a root's Decl
        /// stays null until that record is visited, and only classes derived from a root whose Decl
        /// is set get bound.
        /// </summary>
        private readonly Dictionary<string, BaseNodeType> baseNodeTypes;

        private readonly List<SyntaxTree> syntaxTrees = new List<SyntaxTree>();

        /// <summary>
        /// Holds a root record once it has been seen and routes binding to the shared handler: the
        /// parameterless Bind passes a null base, so the root itself derives from Node, while
        /// Bind(decl) passes the root as the base for a subclass.
        /// </summary>
        private class BaseNodeType
        {
            private readonly Action<CXXRecordDecl, CXXRecordDecl> bindHandler;

            public CXXRecordDecl Decl { get; set; }

            public BaseNodeType(Action<CXXRecordDecl, CXXRecordDecl> bindHandler)
            {
                this.bindHandler = bindHandler;
            }

            public void Bind()
            {
                bindHandler(null, Decl);
            }

            public void Bind(CXXRecordDecl decl)
            {
                bindHandler(Decl, decl);
            }
        }

        public CxxBinder()
        {
            // All five roots share one Bind handler, and that handler only checks whether the base
            // it gets is null, so which root a subclass matches does not change its class output.
            baseNodeTypes = new Dictionary<string, BaseNodeType>
            {
                { "clang::DeclContext", new BaseNodeType(Bind) },
                { "clang::Decl", new BaseNodeType(Bind) },
                { "clang::Type", new BaseNodeType(Bind) },
                { "clang::Attr", new BaseNodeType(Bind)},
                { "clang::Stmt", new BaseNodeType(Bind) },
            };

            astVisitorType = new TypeDeclaration
            {
                Name = "AstVisitor",
                ClassType = ClassType.Class,
                Modifiers = Modifiers.Public | Modifiers.Partial
            };
            // The visitor types are pushed first and own the first two trees; later binding adds
            // Visit methods to them through these fields rather than through currentType.
            PushType(astVisitorType);

            declVisitorType = new TypeDeclaration
            {
                Name = "DeclVisitor",
                ClassType = ClassType.Class,
                Modifiers = Modifiers.Public | Modifiers.Partial
            };
            PushType(declVisitorType);

            // Builds DeclVisitor.Visit(Decl decl) as a switch on decl.Kind whose sections are
            // appended later in VisitEnumDecl, one per DeclKind member.
            var visitMethod = new MethodDeclaration
            {
                Name = "Visit",
                Modifiers = Modifiers.Public,
                ReturnType = new PrimitiveType("void"),
                Body = new BlockStatement
                {
                    (astVisitDeclDispatchStatement = new SwitchStatement
                    {
                        Expression = new MemberReferenceExpression(new IdentifierExpression("decl"), "Kind")
                    })
                }
            };
            visitMethod.Parameters.Add(new ParameterDeclaration(new SimpleType("Decl"), "decl"));
            declVisitorType.Members.Add(visitMethod);

            var visitDeclMethod = new MethodDeclaration
            {
                Name = "VisitDecl",
                Modifiers = Modifiers.Public | Modifiers.Virtual,
                ReturnType = new PrimitiveType("void"),
                Body = new BlockStatement()
            };
            visitDeclMethod.Parameters.Add(new ParameterDeclaration(new SimpleType("Decl"), "decl"));
            declVisitorType.Members.Add(visitDeclMethod);
        }

        /// <summary>
        /// Lazy: the using-directive massager runs on each tree only as the sequence is enumerated,
        /// and runs again on every further enumeration.
        /// </summary>
        public IEnumerable<SyntaxTree> Generate()
        {
            foreach (var syntaxTree in syntaxTrees)
            {
                syntaxTree.AcceptVisitor(new GenerateUsingStatementsMassager());
                yield return syntaxTree;
            }
        }

        /// <summary>
        /// Returns the first root other than DeclContext whose record is known and from which decl
        /// derives, for example Decl for VarDecl, or null when none matches.
        /// </summary>
        private CXXRecordDecl GetRootDecl(CXXRecordDecl decl)
        {
            var baseType = baseNodeTypes.Values.FirstOrDefault(node => node.Decl != null &&
                node.Decl.Name != "DeclContext" &&
                decl.IsDerivedFrom(node.Decl));
            if (baseType == null) return null;
            return baseType.Decl;
        }

        #region AstVisitor/DeclVisitor Generation

        private readonly TypeDeclaration astVisitorType;
        private readonly TypeDeclaration declVisitorType;

        /// <summary>
        /// Wraps a new type in its own SyntaxTree named after it, such as AstVisitor.cs, under
        /// namespace Clang.Ast, and makes it currentType so the members that follow land in it.
        /// </summary>
        private void PushType(TypeDeclaration typeDeclaration)
        {
            var syntaxTree = new SyntaxTree { FileName = typeDeclaration.Name + ".cs" };
            var namespaceDc = new NamespaceDeclaration("Clang.Ast");
            syntaxTree.Members.Add(namespaceDc);
            syntaxTrees.Add(syntaxTree);

            namespaceDc.Members.Add(currentType = typeDeclaration);
        }

        /// <summary>
        /// The type that receives generated members; only PushType sets it.
        /// </summary>
        private TypeDeclaration currentType;
        /// <summary>
        /// The switch inside DeclVisitor.Visit; VisitEnumDecl appends one case per DeclKind member.
        /// </summary>
        private SwitchStatement astVisitDeclDispatchStatement;

        public override void VisitEnumDecl(EnumDecl decl, VisitKind visitKind)
        {
            // Handles each enum once, on entry, and only as a complete definition with a qualified
            // name; the switch below limits it further to the listed Clang enums.
            if (visitKind != VisitKind.Enter || !decl.IsCompleteDefinition || decl.QualifiedName == null)
                return;
            string sharpEnumType;
            bool isFlagsEnum = false;
            // Only these Clang enums are emitted, each under the C# name shown; TokenFlags also
            // gets the Flags attribute.
            switch (decl.QualifiedName)
            {
                case "clang::Decl::Kind": sharpEnumType = "DeclKind"; break;
                case "clang::Type::TypeClass": sharpEnumType = "TypeKind"; break;
                case "clang::BuiltinType::Kind": sharpEnumType = "BuiltinTypeKind"; break;
                case "clang::attr::Kind": sharpEnumType = "AttrKind"; break;
                case "clang::Stmt::StmtClass": sharpEnumType = "StmtKind"; break;
                case "clang::tok::TokenKind": sharpEnumType = "TokenKind"; break;
                case "clang::Token::TokenFlags": sharpEnumType = "TokenFlags"; isFlagsEnum = true; break;
                case "clang::tok::ObjCKeywordKind": sharpEnumType = "ObjCKeywordKind"; break;
                case "clang::tok::PPKeywordKind": sharpEnumType = "PPKeywordKind"; break;
                default: return;
            }

            var typeDeclaration = new TypeDeclaration
            {
                Name = sharpEnumType,
                ClassType = ClassType.Enum,
                Modifiers = Modifiers.Public
            };
            PushType(typeDeclaration);

            // The C# enum uses the integer type that Clang reports for the C++ enum as its
            // underlying type.
            typeDeclaration.BaseTypes.Add(decl.IntegerQualType.Bind());

            if (isFlagsEnum)
                typeDeclaration.Attributes.Add(new AttributeSection(new Attribute
                    {
                        Type = AstType.Create("System.Flags")
                    }));

            // Range markers are dropped so the C# enum holds only real kinds: the named sentinels,
            // and any name that begins with lowercase first or last in a case-sensitive ordinal
            // comparison.
            foreach (var item in decl.Decls<EnumConstantDecl>())
            {
                var name = item.Name;
                switch (name)
                {
                    case "NUM_ATTRS": break;
                    case "LAST_INHERITABLE_PARAM": break;
                    case "LAST_INHERITABLE": break;
                    case "LastKind":
                    case "TypeLast":
                    case "TagFirst":
                    case "TagLast":
                    {
                        break;
                    }
                    default:
                        if (name.StartsWith("first", StringComparison.Ordinal) ||
                            name.StartsWith("last", StringComparison.Ordinal))
                        {
                            break;
                        }
                        // Stmt kinds are renamed to match their class names, so IfStmtClass
                        // becomes IfStmt (five is the length of the Class suffix), and NoStmt
                        // becomes None.
                        if (sharpEnumType == "StmtKind")
                        {
                            if (name.EndsWith("Class", StringComparison.Ordinal))
                                name = name.Substring(0, name.Length - 5);
                            if (name == "NoStmt")
                                name = "None";
                        }
                        // The member's value comes from the bound constant; only its name is
                        // replaced here.
                        var memberDeclaration = BindingGenerator.Bind(item);
                        memberDeclaration.Name = name;
                        currentType.Members.Add(memberDeclaration);

                        // For a DeclKind member such as Var, this appends 'case DeclKind.Var:
                        // VisitVarDecl((VarDecl)decl); break;' to DeclVisitor.Visit, which relies
                        // on the class being named member plus Decl.
                        if (sharpEnumType == "DeclKind")
                        {
                            var enumSectionDecl = new SwitchSection();
                            enumSectionDecl.CaseLabels.Add(new CaseLabel(
                                new MemberReferenceExpression(
                                    new TypeReferenceExpression(new SimpleType(sharpEnumType)), name)));
                            enumSectionDecl.Statements.Add(
                                new InvocationExpression(
                                    new IdentifierExpression("Visit" + name + "Decl"),
                                    new CastExpression(
                                        new SimpleType(name + "Decl"),
                                        new IdentifierExpression("decl"))));
                            enumSectionDecl.Statements.Add(new BreakStatement());
                            astVisitDeclDispatchStatement.SwitchSections.Add(enumSectionDecl);
                        }
                        break;
                }
            }
        }

        public override void VisitCXXRecordDecl(CXXRecordDecl decl, VisitKind visitKind)
        {
            // Acts once per class, on entry, and only for complete definitions with a name, which
            // skips forward declarations and anonymous records.
            if (visitKind != VisitKind.Enter || !decl.IsCompleteDefinition || decl.Name == null)
                return;

            BaseNodeType baseNodeType;
            // A root record is stored so that later subclasses can be matched against it;
            // DeclContext is stored but never bound as a class of its own.
            if (baseNodeTypes.TryGetValue(decl.QualifiedName, out baseNodeType))
            {
                baseNodeType.Decl = decl;
                if (decl.QualifiedName != "clang::DeclContext")
                    baseNodeType.Bind();
                return;
            }

            switch (decl.QualifiedName)
            {
                // ObjCObjectTypeImpl is left out of the binding entirely.
                case "clang::ObjCObjectTypeImpl": return;
            }

            // A class is bound under the first stored root it derives from, and only once; a
            // record that derives from no stored root, or is seen before its root, produces
            // nothing.
            foreach (var node in baseNodeTypes.Values)
            {
                if (node.Decl != null && decl.IsDerivedFrom(node.Decl))
                {
                    node.Bind(decl);
                    return;
                }
            }
        }

        /// <summary>
        /// Emits the partial class for one record: a kind attribute or the abstract modifier, the
        /// base list, a handle constructor, DeclContext forwarders where needed, and the Accept and
        /// Visit methods.
        /// </summary>
        private void Bind(CXXRecordDecl baseDecl, CXXRecordDecl decl)
        {
            var typeDeclaration = new TypeDeclaration
            {
                Name = decl.Name,
                ClassType = ClassType.Class,
                Modifiers = Modifiers.Public | Modifiers.Partial
            };
            PushType(typeDeclaration);

            EnumMemberDeclaration enumDeclaration = null;
            // Searches the trees built so far for the kind member: member name plus root name must
            // equal the class name, inside the enum named root plus Kind. For example, Var in
            // DeclKind matches VarDecl and Builtin in TypeKind matches BuiltinType; for Stmt the
            // suffix is null, so IfStmt matches directly.
            var rootDecl = GetRootDecl(decl);
            if (rootDecl != null)
            {
                var suffix = rootDecl.Name;
                if (suffix == "Stmt") suffix = null;
                foreach (var syntaxTree in syntaxTrees)
                {
                    enumDeclaration = syntaxTree.Descendants.OfType<EnumMemberDeclaration>().FirstOrDefault(c =>
                        c.Name + suffix == decl.Name &&
                        c.GetParent<TypeDeclaration>().Name == rootDecl.Name + "Kind");
                    if (enumDeclaration != null)
                        break;
                }
            }

            // A found kind becomes an attribute named after the root, such as
            // [Decl(DeclKind.Var)]; a class with no matching kind member is made abstract instead.
            if (enumDeclaration != null)
            {
                var attribute = new Attribute
                {
                    Type = new SimpleType(rootDecl.Name),
                    Arguments =
                    {
                        new MemberReferenceExpression(
                            new TypeReferenceExpression(new SimpleType(enumDeclaration.GetParent<TypeDeclaration>().Name)),
                            enumDeclaration.Name)
                    }
                };
                currentType.Attributes.Add(new AttributeSection(attribute));
            }
            else
            {
                currentType.Modifiers |= Modifiers.Abstract;
            }

            var generateDeclContext = false;
            // Subclasses copy their C++ base list; the root itself, with a null baseDecl, derives
            // from Node.
            if (baseDecl != null)
                foreach (var baseType in decl.BaseSpecifiers)
                {
                    // Bases that are not plain record types are skipped, as is
                    // ExtQualsTypeCommonBase.
                    var baseTypeName = ((baseType.QualType.Type as RecordType)?.Decl)?.Name;
                    if (baseTypeName == null) continue;

                    if (baseTypeName == "ExtQualsTypeCommonBase")
                        continue;
                    // Deriving from DeclContext triggers the forwarding members generated below.
                    generateDeclContext |= (baseTypeName == "DeclContext");

                    // The type starts with no bases, so only the first base kept becomes the C#
                    // base class; later ones, such as DeclContext, become interface names like
                    // IDeclContext.
                    if (currentType.BaseTypes.Count > 0)
                        baseTypeName = GetInterfaceName(baseTypeName);
                    currentType.BaseTypes.Add(AstType.Create(baseTypeName));
                }
            else
            {
                currentType.BaseTypes.Add(new SimpleType("Node"));
            }

            // Generates 'internal X(System.IntPtr handle) : base(handle)', so every bound class
            // passes its native handle up the chain.
            var constructor = new ConstructorDeclaration
            {
                Modifiers = Modifiers.Internal,
                Body = new BlockStatement(),
                Initializer = new ConstructorInitializer()
            };
            constructor.Parameters.Add(new ParameterDeclaration(AstType.Create("System.IntPtr"), "handle"));
            constructor.Initializer.Arguments.Add(new IdentifierExpression("handle"));
            // The DeclContext forwarders are added before the constructor, so they come first in
            // the class.
            if (generateDeclContext)
                GenerateDeclContext();
            currentType.Members.Add(constructor);

            // Attr classes get no Accept or Visit methods; the null check avoids calling
            // IsDerivedFrom while Attr is still unknown.
            var attrBaseDecl = baseNodeTypes["clang::Attr"].Decl;
            if (decl == attrBaseDecl || (attrBaseDecl != null && decl.IsDerivedFrom(attrBaseDecl)))
                return;
            GenerateAcceptAstVisitor(decl);
        }

        private static string GetInterfaceName(string baseType)
        {
            switch (baseType)
            {
                case "APFloatStorage":
                case "APIntStorage":
                case "APNumericStorage": return "Llvm.I" + baseType;
                default: return "I" + baseType;
            }
        }

        /// <summary>
        /// Splits a dotted name into nested MemberTypes and attaches the type arguments to the last
        /// part only; 'System.IntPtr' becomes MemberType(SimpleType System, IntPtr).
        /// </summary>
        public static AstType CreateAstType(string dottedName, IEnumerable<AstType> typeArguments)
        {
            var parts = dottedName.Split('.');
            if (parts.Length == 1) return new SimpleType(dottedName, typeArguments);

            AstType type = new SimpleType(parts[0]);
            for (var i = 1; i < parts.Length; i++)
            {
                if (i < parts.Length - 1)
                    type = new MemberType(type, parts[i]);
                else
                    type = new MemberType(type, parts[i], typeArguments);
            }
            return type;
        }

        /// <summary>
        /// The void type becomes the keyword; a generic type drops everything from its backtick on,
        /// so IEnumerable`1 becomes IEnumerable, and its type arguments are converted recursively.
        /// </summary>
        private AstType GenerateReflectedType(Type type)
        {
            if (type == typeof (void))
                return new PrimitiveType("void");

            var name = type.FullName;
            if (type.IsGenericType)
                name = name.Substring(0, name.IndexOf('`'));

            return CreateAstType(name, type.GetGenericArguments().Select(at => GenerateReflectedType(at)));
        }

        /// <summary>
        /// Writes forwarders for the DeclContext interface by reading its members through
        /// reflection; an IDeclContextTemplate type in the same assembly is used instead when one
        /// is present.
        /// </summary>
        private void GenerateDeclContext()
        {
            var type = typeof (IDeclContext);
            var templateType = type.Assembly.GetType("Clang.Ast.IDeclContextTemplate", false);
            if (templateType != null) type = templateType;

            foreach (var member in type.GetMembers())
            {
                var property = member as PropertyInfo;
                if (property != null)
                {
                    var decl = new PropertyDeclaration
                    {
                        Name = property.Name,
                        Modifiers = Modifiers.Public,
                        ReturnType = GenerateReflectedType(property.PropertyType),
                    };
                    // The getter body is 'return DeclContextImpl.Name(this);', so the property is
                    // served by a helper that takes the instance.
                    if (property.CanRead)
                    {
                        decl.Getter = new Accessor
                        {
                            Body = new BlockStatement
                            {
                                new ReturnStatement(
                                    new InvocationExpression(
                                        new MemberReferenceExpression(
                                            new IdentifierExpression("DeclContextImpl"), property.Name),
                                        new ThisReferenceExpression()))
                            }
                        };
                    }
                    // Writable properties are not supported and stop generation with an exception.
                    if (property.CanWrite)
                        throw new NotImplementedException("property setters for IDeclContext");
                    currentType.Members.Add(decl);
                }

                var method = member as MethodInfo;
                // Property accessors have special names, so they are skipped here; Accept is left
                // out because GenerateAcceptAstVisitor writes its own.
                if (method != null && !method.IsSpecialName)
                {
                    if (method.Name == "Accept") continue;

                    // The call passes this first and then each parameter by name, so M(a, b)
                    // forwards as DeclContextImpl.M(this, a, b).
                    var invocationExpression = new InvocationExpression(
                        new MemberReferenceExpression(
                            new IdentifierExpression("DeclContextImpl"), method.Name),
                        new Expression[] { new ThisReferenceExpression() }
                            .Concat(method.GetParameters().Select(p => new IdentifierExpression(p.Name))));

                    var decl = new MethodDeclaration
                    {
                        Name = method.Name,
                        Modifiers = Modifiers.Public,
                        ReturnType = GenerateReflectedType(method.ReturnType),
                    };

                    // Void methods make the call as a plain statement; all others return the
                    // forwarded result.
                    if (method.ReturnType == typeof (void))
                    {
                        decl.Body = new BlockStatement
                        {
                            invocationExpression
                        };
                    }
                    else
                    {
                        decl.Body = new BlockStatement
                        {
                            new ReturnStatement(invocationExpression)
                        };
                    }

                    foreach (var methodParam in method.GetParameters())
                        decl.Parameters.Add(new ParameterDeclaration(
                            GenerateReflectedType(methodParam.ParameterType), methodParam.Name));
                    currentType.Members.Add(decl);
                }
            }
        }

        private void GenerateAcceptAstVisitor(CXXRecordDecl decl)
        {
            // The parameter is named after the lowercased root, for example decl for any Decl
            // subclass, or after the class's own name when no root matches.
            var rootDecl = GetRootDecl(decl);
            var paramName = rootDecl?.Name ?? decl.Name;
            paramName = paramName.ToLower();

            CXXRecordDecl baseDecl = null;
            // Only the first C++ base serves as the parent in the visit chain, and
            // ExtQualsTypeCommonBase counts as no base.
            if (decl.NumBases > 0)
            {
                var baseType = decl.BaseSpecifiers.First().QualType.Type as RecordType;
                if (baseType != null) baseDecl = baseType.Decl as CXXRecordDecl;
                if (baseDecl?.Name == "ExtQualsTypeCommonBase")
                    baseDecl = null; // special case for ExtQualsTypeCommonBase and ExtQualsType.
            }

            var acceptAstVisitorMethod = new MethodDeclaration
            {
                Name = "Accept",
                Modifiers = Modifiers.Public | Modifiers.Override,
                ReturnType = new PrimitiveType("void")
            };

            var visitDeclMethod = new MethodDeclaration
            {
                Name = "Visit" + decl.Name,
                Modifiers = Modifiers.Public | Modifiers.Virtual,
                ReturnType = new PrimitiveType("void")
            };

            acceptAstVisitorMethod.Parameters.Add(
                new ParameterDeclaration(new SimpleType("AstVisitor"), "visitor"));
            visitDeclMethod.Parameters.Add(
                new ParameterDeclaration(new SimpleType(decl.Name), paramName));

            var declContextBase = baseNodeTypes["clang::DeclContext"].Decl;

            // DeclContext classes are visited around their children: Enter, then
            // DeclContextImpl.Accept(this, visitor), then Leave, so their Visit method also takes
            // a VisitKind.
            if (declContextBase != null && decl.IsDerivedFrom(declContextBase))
            {
                acceptAstVisitorMethod.Body = new BlockStatement
                {
                    GenerateVisitInvocation(decl.Name, VisitKind.Enter),
                    new InvocationExpression(
                        new MemberReferenceExpression(
                            new IdentifierExpression("DeclContextImpl"), "Accept"),
                        new ThisReferenceExpression(),
                        new IdentifierExpression("visitor")),
                    GenerateVisitInvocation(decl.Name, VisitKind.Leave)
                };
                visitDeclMethod.Parameters.Add(
                    new ParameterDeclaration(new SimpleType("VisitKind"), "visitKind"));
            }
            else
            {
                acceptAstVisitorMethod.Body = new BlockStatement
                {
                    GenerateVisitInvocation(decl.Name)
                };
            }

            // VisitX forwards to the Visit method of its first base, or to VisitNode when there is
            // none; visitKind is passed on only when that base is itself a DeclContext, whose
            // Visit takes it.
            var invocationArguments = new List<IdentifierExpression> { new IdentifierExpression(paramName) };
            if (declContextBase != null && baseDecl != null && baseDecl.IsDerivedFrom(declContextBase))
            {
                invocationArguments.Add(new IdentifierExpression("visitKind"));
            }

            visitDeclMethod.Body = new BlockStatement
            {
                new InvocationExpression(
                    new IdentifierExpression("Visit" + (baseDecl == null ? "Node" : baseDecl.Name)),
                    invocationArguments.ToArray())
            };

            // The Visit method goes into AstVisitor, and Accept goes into the class being bound.
            astVisitorType.Members.Add(visitDeclMethod);
            currentType.Members.Add(acceptAstVisitorMethod);
            
            var declBase = baseNodeTypes["clang::Decl"].Decl;
            // Decl subclasses also get a copy in DeclVisitor without the visitKind parameter;
            // cloning leaves the AstVisitor version intact.
            if (declBase != null && decl.IsDerivedFrom(declBase))
            {
                visitDeclMethod = (MethodDeclaration)visitDeclMethod.Clone();

                if (visitDeclMethod.Parameters.Count == 2)
                    visitDeclMethod.Parameters.Last().Remove();

                // The first body statement is the forwarding call built above; its visitKind
                // argument, when present, is removed to match the trimmed parameters.
                var decContextInvocation = ((InvocationExpression)((ExpressionStatement)visitDeclMethod.Body.Statements.First()).Expression);
                if (decContextInvocation.Arguments.Count == 2)
                    decContextInvocation.Arguments.Last().Remove();
                declVisitorType.Members.Add(visitDeclMethod);
            }
        }

        /// <summary>
        /// Builds visitor.VisitName(this), or visitor.VisitName(this, VisitKind.Enter) when a kind
        /// is given; ToString on the nullable yields the enum member's name.
        /// </summary>
        private static InvocationExpression GenerateVisitInvocation(string name, VisitKind? visitKind = null)
        {
            var arguments = new Expression[visitKind.HasValue ? 2 : 1];
            arguments[0] = new ThisReferenceExpression();
            if (visitKind.HasValue)
                arguments[1] = new MemberReferenceExpression(
                    new IdentifierExpression("VisitKind"), visitKind.ToString());

            return new InvocationExpression(
                new MemberReferenceExpression(new IdentifierExpression("visitor"), "Visit" + name),
                arguments);
        }

        #endregion
    }
}
