# Builds everything with the .NET SDK (and gcc for the native stand-ins in stubs/), runs all
# tests under Mono and Xvfb, and ends with the line "N passed, N failed".

NUGET := $(shell dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')
XUNIT := $(NUGET)xunit.runner.console/2.9.3/tools/net48
TESTDIR := tests/ChatExaminer.Tests/bin/Debug/net48

.PHONY: all build test

all: build

build:
	dotnet build ChatExaminer.sln

# the runner is copied beside the tests, so that the program's startup folder is the tests' folder;
# the tests keep their settings in a folder of their own, apart from the user's.
# Now and then (about one run in fifteen here) Mono's libgdiplus aborts on a double free while a
# font is finalized, and the crashed runner then hangs: such a run is stopped and made once more.
test: build
	@cp $(XUNIT)/* $(TESTDIR)/
	@cd $(TESTDIR) && for run in 1 2; do \
		XDG_CONFIG_HOME=$$PWD/config MONO_IOMAP=all timeout -s KILL 180 xvfb-run -a mono xunit.console.exe ChatExaminer.Tests.dll -parallel none -noshadow > test.log 2>&1; \
		rc=$$?; grep -q "Native Crash Reporting" test.log || break; \
	done; cat test.log; \
	awk -F'[:,] *' '/Total:/ { t=$$2; e=$$4; f=$$6; s=$$8 } \
		END { printf "%d passed, %d failed\n", t-e-f-s, e+f; exit (t == 0 || e+f > 0) }' test.log && [ $$rc -eq 0 ]
