using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Math=System.Math;

using ICSharpCode.NRefactory.CSharp;

using Clang;
using Clang.Ast;
using Clang.Frontend;
using Clang.Utils;
using Clang.Tooling;

using Sharpie.Xcode;
using Sharpie.Tooling;

namespace Sharpie.BootstrapTool {
    [Tool ("bootstrap", "Generate the Clang C# bootstrap binding", 500, false, true)]
    public class BootstrapTool : CommonTool {
        public BootstrapToolOptions Options { get; } = new BootstrapToolOptions ();

        protected override void Run ()
        {
            int rc = new BootstrapDriver (Options.NoXctoolchain).Run ();
            if (rc != 0) {
                throw new Tool.ExitException (rc);
            }
        }

        public class BootstrapToolOptions : OptionSection {
            public BootstrapToolOptions () : base ("Bootstrap Options") {}

            [Option ("ignorexctoolchain", "Ignore XcodeDefault.xctoolchain search path.")]
            public bool NoXctoolchain { get; set; }
        }
    }

    class BootstrapDriver : Clang.Driver {
        static string FindClangIncludeDir ()
        {
            var dir = new DirectoryInfo (Environment.CurrentDirectory);
            while (dir.FullName != dir.Root.FullName) {
                string llvm_build = Path.Combine (dir.FullName, "llvm", "_install");
                if (Directory.Exists (llvm_build)) {
                    llvm_build = Path.Combine (llvm_build, "include");
                    if (Directory.Exists (llvm_build))
                        return llvm_build;
                    else
                        return null;
                }
                dir = new DirectoryInfo (Path.Combine (dir.FullName, ".."));
            }
            return null;
        }

        public bool NoXctoolchain { get; set; }

        public BootstrapDriver (bool noXctoolchain)
        {
            ToolName = "sharpie-bootstrap";
            GenerateTopLevelWrapperHeader = true;
            NoXctoolchain = noXctoolchain;
        }

        public int Run ()
        {
            string clang_include = FindClangIncludeDir ();
            if (clang_include == null) {
                Console.Error.WriteLine ("error: unable to locate LLVM/Clang (should be at 'llvm/_install' at the top of the checkout");
                return 1;
            }

            string ast = Path.Combine (clang_include, "clang", "AST", "AST.h");
            if (!File.Exists (ast)) {
                Console.Error.WriteLine ("error: unable to locate " + ast);
                return 1;
            }

            var sdk = Application.GetNewestPlatformSdkInAnyApplication ("macosx");
            if (sdk == null) {
                Console.Error.WriteLine ("unable to locate {0} SDK in any Xcode", "macosx");
                return 1;
            }

            var cflags = new List<string> ();
            cflags.AddRange (new [] {
                "-c",
                "-v",
                "-x", "c++",
                "-std=c++17",
                "-stdlib=libc++",
                "-I", clang_include,
                "-D__STDC_CONSTANT_MACROS",
                "-D__STDC_FORMAT_MACROS",
                "-D__STDC_LIMIT_MACROS",
            });

            if (!NoXctoolchain) {
                cflags.Add ("-I");
                cflags.Add (sdk.Platform.Application.Location.Combine (
                    "Contents", "Developer", "Toolchains", "XcodeDefault.xctoolchain",
                    "usr", "include", "c++", "v1"));
            }

            return base.Run (new [] {
                ast,
                Path.Combine (clang_include, "clang", "Lex", "Token.h"),
                Path.Combine (clang_include, "clang", "AST", "RecursiveASTVisitor.h")
            }, cflags.ToArray ().Concat (sdk.GetCflags ()).ToArray ());
        }

        protected override void HandleTranslationUnit (TranslationUnitDecl translationUnit)
        {
            var ast_dir = Path.Combine ("Clang", "Ast", "Generated");
            var lex_dir = Path.Combine ("Clang", "Lex", "Generated");
            foreach (var dir in new [] { ast_dir, lex_dir }) {
                Directory.CreateDirectory (dir);
                foreach (var file in Directory.GetFiles (dir)) {
                    File.Delete (file);
                }
            }

            var binder = new CxxBinder ();
            translationUnit.Accept (binder);
            foreach (var st in binder.Generate ()) {
                string outFile;
                switch (st.FileName) {
                case "Token.cs":
                case "TokenKind.cs":
                case "TokenFlags.cs":
                case "ObjCKeywordKind.cs":
                case "PPKeywordKind.cs":
                    st.Descendants.OfType<NamespaceDeclaration> ().First ().Name = "Clang.Lex";
                    outFile = Path.Combine (lex_dir, st.FileName);
                    break;
                default:
                    outFile = Path.Combine (ast_dir, st.FileName);
                    break;
                }

                using (var writer = new StreamWriter (outFile)) {
                    writer.WriteLine ("// WARNING - AUTOGENERATED - DO NOT EDIT");
                    writer.WriteLine ("// ");
                    writer.WriteLine ("// Generated using `sharpie bootstrap`");
                    writer.WriteLine ("// ");
                    writer.WriteLine ("// {0}", st.FileName);
                    writer.WriteLine ("// ");
                    writer.WriteLine ("// Author:");
                    writer.WriteLine ("//   Jane Doe <jane.doe@mail.example>");
                    writer.WriteLine ("//   John Roe <john.roe@mail.example>");
                    writer.WriteLine ("// ");
                    writer.WriteLine ("// Copyright (c) Example Vendor.");
                    writer.WriteLine ("// Copyright 2015 Example Vendor. All rights reserved.");
                    writer.WriteLine ();
                    st.AcceptVisitor (new CSharpOutputVisitor (writer, FormattingOptionsFactory.CreateMono ()));
                }
            }

            var visitorCs = new RecursiveAstVisitorT4CSharp ();
            visitorCs.TraverseDecl (translationUnit);
            File.WriteAllText (Path.Combine (ast_dir, "RecursiveAstVisitor.cs"), visitorCs.TransformText ());

            var visitorCpp = new RecursiveAstVisitorT4Cxx ();
            visitorCpp.TraverseDecl (translationUnit);
            File.WriteAllText (Path.Combine ("Clang", "libclang-mono", "ast-visitor.cpp"), visitorCpp.TransformText ());
        }
    }
}
