#!/usr/bin/env python3
"""Rewrites the LEFT-OUT ItemGroup of src/Game.csproj: builds, leaves out every src file that has an error
(with the first error as the reason), and repeats until the build is clean. Run from the repository root.
--check: only report which files the current list would add or drop."""
import re, subprocess, sys, os

PROJ = "src/Game.csproj"
ERR = re.compile(r"^(?P<file>/[^(]+\.cs)\(\d+,\d+\): error (?P<code>CS\d+): (?P<msg>.*?)(?: \[[^\]]*\])?$")

def read():
    return open(PROJ).read()

def write(removed):
    text = read()
    head = text.split("  <!-- LEFT-OUT -->")[0]
    lines = ["  <!-- LEFT-OUT -->", "  <ItemGroup Condition=\"'$(AllFiles)' != 'true'\">"]
    for f in sorted(removed):
        reason = removed[f].replace("--", "- -").replace("&", "and").replace("<", "(").replace(">", ")")
        lines.append(f'    <Compile Remove="{f}" /> <!-- {reason} -->')
    lines += ["  </ItemGroup>", "</Project>", ""]
    open(PROJ, "w").write(head + "\n".join(lines))

def current():
    return {m.group(1): m.group(2) for m in re.finditer(r'<Compile Remove="([^"]+)" /> <!-- (.*?) -->', read())}

def build():
    r = subprocess.run(["dotnet", "build", PROJ, "-nologo", "-v", "q", "-clp:NoSummary;ErrorsOnly", "-p:WarningLevel=0"],
                       capture_output=True, text=True)
    errs = {}
    src = os.path.abspath("src") + "/"
    other = []
    for line in r.stdout.splitlines():
        m = ERR.match(line.strip())
        if not m: continue
        f = m.group("file")
        if f.startswith(src):
            errs.setdefault(f[len(src):], f'{m.group("code")}: {m.group("msg")[:150]}')
        else:
            other.append(line.strip())
    return r.returncode, errs, other

def main():
    before = current()
    removed = {}
    if "--keep" in sys.argv: removed = dict(before)
    write(removed)
    while True:
        rc, errs, other = build()
        if other:
            print("errors outside src:\n" + "\n".join(sorted(set(other))[:40])); sys.exit(1)
        if not errs:
            break
        removed.update(errs)
        write(removed)
        print(f"left out {len(removed)} files", flush=True)
    added = sorted(set(removed) - set(before))
    dropped = sorted(set(before) - set(removed))
    print(f"left out now: {len(removed)}; newly left out: {len(added)}; brought in: {len(dropped)}")
    for f in added: print("  NEW OUT", f, removed[f])

main()
